/*
 * Data request body with service type, source and destination addresses, ESM class, registered
 * delivery and data coding. The parameterless constructor creates and registers these six fields,
 * and the byte constructor leaves parsing to the base segment.
 */
using Ozeki.Common;

namespace Ozeki.Smpp
{
    /// <summary>
    /// Represents a data sm body.
    /// </summary>
    public class PDUBody_DATA_SM : OzSmpp_PDUSegment
    {
        public OzSmpp_ServiceType ServiceType { get; set; }
        public OzSmpp_Address SourceAddr { get; set; }
        public OzSmpp_Address DestAddr { get; set; }
        public OzSmpp_EsmClass EsmClass { get; set; }
        public OzSmpp_RegisteredDelivery RegisteredDelivery { get; set; }
        public OzSmpp_DataCoding DataCoding { get; set; }

        #region Constructors

        public PDUBody_DATA_SM()
        {
            CreateFields();
            AddFields();
        }

        public PDUBody_DATA_SM(byte[] bodyBytes)
            : base(bodyBytes)
        {
        }
        #endregion

        #region Fields

        /// <summary>
        /// Each field created here is registered in AddFields in the same sequence.
        /// </summary>
        public override void CreateFields()
        {
            ServiceType = new OzSmpp_ServiceType();
            SourceAddr = new OzSmpp_Address();
            DestAddr = new OzSmpp_Address();
            EsmClass = new OzSmpp_EsmClass();
            RegisteredDelivery = new OzSmpp_RegisteredDelivery();
            DataCoding = new OzSmpp_DataCoding();
        }

        public override void AddFields()
        {

            Fields.Add(ServiceType);
            Fields.Add(SourceAddr);
            Fields.Add(DestAddr);
            Fields.Add(EsmClass);
            Fields.Add(RegisteredDelivery);
            Fields.Add(DataCoding);
        }
        #endregion
    }
}
