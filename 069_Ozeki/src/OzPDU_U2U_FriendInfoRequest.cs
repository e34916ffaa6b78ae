/*
 * Data-contract request with no payload of its own beyond a fixed Command ID, and it overrides the
 * validity period to 300 seconds (five minutes).
 */
using System.Runtime.Serialization;

namespace Ozeki {
    /// <summary>
    /// Child of <see cref="OzPDU_U2U"/>.
    /// </summary>
    [OzA_NiceTypeName("OzPDU_U2U_FriendInfoRequest")]
    [DataContract(Name = "OzPDU_U2U_FriendInfoRequest", Namespace = "Ozeki")]
    
    public class OzPDU_U2U_FriendInfoRequest : OzPDU_U2U {
        public const string CommandID = "2c006fd0-5ecd-4f90-9680-8ecab5e534e7";
        [DataMember]
        public override string Command { get { return CommandID; } }
        public OzPDU_U2U_FriendInfoRequest() { }
        protected override int getValidityPeriodInSeconds() { return 300; }
    }
}
