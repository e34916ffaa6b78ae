/*
 * Defines a serializable peer message that names an initiating station and a target station, both
 * set by assignment after the parameterless constructor. It returns 300 from the base class's
 * validity-period hook.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("OzPDU_U2U_Punch")]
    [DataContract(Name = "OzPDU_U2U_Punch", Namespace = "Ozeki")]
	public class OzPDU_U2U_Punch : OzPDU_U2U
    {
        #region Message attributes
        public const string CommandID = "3b2bac11-2c6a-4766-95e3-5df864426446";

        [DataMember]
		public string InitiatingStation;
		[DataMember]
		public string TargetStation;
		
        [DataMember]
        public override string Command
        {
            get { return CommandID; }
        }
        #endregion

        public OzPDU_U2U_Punch()
		{
		}

        protected override int getValidityPeriodInSeconds()
        {
            return 300;
        }
    }
}
