/*
 * Data-contract message with a fixed Command ID that names an initiating station and a target
 * station. It overrides the validity period to 300 seconds.
 */
using System.Runtime.Serialization;
using Ozeki.Common;
using Ozeki.Interface.App;

namespace Ozeki {
    /// <summary>
    /// Child of <see cref="OzPDU_U2U"/>.
    /// </summary>
    [OzA_NiceTypeName("OzPDU_U2U_Punch")]
    [DataContract(Name = "OzPDU_U2U_Punch", Namespace = "Ozeki")]
    public class OzPDU_U2U_Punch : OzPDU_U2U {
        public const string CommandID = "3b2bac11-2c6a-4766-95e3-5df864426446";
        [DataMember]
        public string InitiatingStation;
        [DataMember]
        public string TargetStation;
        [DataMember]
        public override string Command { get { return CommandID; } }
        public OzPDU_U2U_Punch() { }
        protected override int getValidityPeriodInSeconds() { return 300; }
    }
}
