/*
 * Wraps an opaque data string that is stored and forwarded between stations, together with its
 * source station, target station and target domain. It lives for the base seven days unless the
 * four-argument constructor supplies ValidUntil.
 */
using System.Runtime.Serialization;
namespace Ozeki
{
    [DataContract(
        Name = "OzPDU_U2U_ChatMessage_Store",
        Namespace = "Ozeki"
    ), OzA_NiceTypeName("OzPDU_U2U_ChatMessage_Store")]
    public class OzPDU_U2U_ChatMessage_Store
        :
            OzPDU_U2U
    {
        public new const string CommandID = "86fcf9a8-f1bc-43ca-8ad7-3fb95741e2e1";
        [DataMember]
        public string FromStation;
        [DataMember]
        public string ToStation;
        [DataMember]
        public string ToDomain;
        [DataMember]
        public string Data;

        [DataMember]
        public override string Command
        {
            get
            {
                return CommandID;
            }
        }

        public OzPDU_U2U_ChatMessage_Store()
        {
        }
        public OzPDU_U2U_ChatMessage_Store( string fromStation, string toStation, string dataToStoreAndForward, string validUntil )
        {
            this.FromStation = fromStation;
            this.ToStation = toStation;
            this.Data = dataToStoreAndForward;
            this.ValidUntil = validUntil;
        }
    }
}
