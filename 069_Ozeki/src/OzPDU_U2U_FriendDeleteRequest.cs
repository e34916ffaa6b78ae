/*
 * Defines a serializable peer message that carries one friend ID under a fixed command ID. It
 * offers a parameterless constructor and one that sets FriendID.
 */
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki
{
    [OzA_NiceTypeName("OzPDU_U2U_FriendDeleteRequest")]
    [DataContract(Name = "OzPDU_U2U_FriendDeletepRequest", Namespace = "Ozeki")]
    public class OzPDU_U2U_FriendDeleteRequest : OzPDU_U2U
    {
        #region Message attributes
        public const string CommandID = "82cc7a1d-1282-4c1f-b795-96e4ea856176";
        [DataMember]
		public string FriendID;

        [DataMember]
        public override string Command
        {
            get { return CommandID; }
        }
        #endregion

        /// <summary>
        /// This constructor leaves FriendID null until it is assigned.
        /// </summary>
        public OzPDU_U2U_FriendDeleteRequest()
        {
        }

        public OzPDU_U2U_FriendDeleteRequest(string friendID)
        {
            FriendID = friendID;
        }
    }
}
