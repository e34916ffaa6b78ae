/*
 * Data-contract message with a fixed Command ID that carries a station's ID, public key and
 * endpoint as plain strings. It overrides the validity period to 300 seconds.
 */
using System.Runtime.Serialization;
using Ozeki.Common;
using Ozeki.Interface.App;

namespace Ozeki {
    /// <summary>
    /// Child of <see cref="OzPDU_U2U"/>.
    /// </summary>
    [OzA_NiceTypeName("OzPDU_U2U_Ping")]
    [DataContract(Name = "OzPDU_U2U_Ping", Namespace = "Ozeki")]
    public class OzPDU_U2U_Ping : OzPDU_U2U {
        public const string CommandID = "fe8e2957-0d34-4b78-92a3-933f8dfb8135";
        [DataMember]
        public string StationID;
        [DataMember]
        public string StationPublicKey;
        [DataMember]
        public string StationEndpoint;
        
        [DataMember]
        public override string Command { get { return CommandID; } }
        public OzPDU_U2U_Ping() { }
        protected override int getValidityPeriodInSeconds() { return 300; }
    }
}
