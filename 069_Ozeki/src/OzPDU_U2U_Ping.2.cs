/*
 * Defines a serializable peer message that carries a station ID, a public key and an endpoint. The
 * only constructor leaves all three null, so callers set them by assignment, and the class returns
 * 300 from the base class's validity-period hook.
 */
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki
{
    [OzA_NiceTypeName("OzPDU_U2U_Ping")]
    [DataContract(Name = "OzPDU_U2U_Ping", Namespace = "Ozeki")]
	public class OzPDU_U2U_Ping : OzPDU_U2U
    {
        #region Message attributes
        public const string CommandID = "fe8e2957-0d34-4b78-92a3-933f8dfb8135";

        [DataMember]
		public string StationID;
		[DataMember]
		public string StationPublicKey;
		[DataMember]
		public string StationEndpoint;

        [DataMember]
        public override string Command
        {
            get { return CommandID; }
        }
        #endregion

        public OzPDU_U2U_Ping()
		{
		}

        protected override int getValidityPeriodInSeconds()
        {
            return 300;
        }
    }
}
