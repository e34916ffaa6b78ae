/*
 * Defines a serializable peer message that names two friend IDs, an initiating one and a target
 * one, under a fixed command ID.
 */
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki
{
    [OzA_NiceTypeName("OzPDU_U2U_FriendshipDeleteRequest")]
    [DataContract(Name = "OzPDU_U2U_FriendshipDeletepRequest", Namespace = "Ozeki")]
    public class OzPDU_U2U_FriendshipDeleteRequest : OzPDU_U2U
    {
        #region Message attributes
        public const string CommandID = "edd3d460-4877-49cc-9976-dc01fe97bdac";
        [DataMember]
		public string InitiatingFriendID;
		[DataMember]
		public string TargetFriendID;

        [DataMember]
        public override string Command
        {
            get { return CommandID; }
        }
        #endregion

        public OzPDU_U2U_FriendshipDeleteRequest()
        {
        }

        /// <summary>
        /// The arguments are stored as given, with no null or empty check. Their order alone
        /// decides which friend is the initiator and which is the target.
        /// </summary>
        public OzPDU_U2U_FriendshipDeleteRequest(string initiatingFriendID, string targetFriendID)
        {
            InitiatingFriendID = initiatingFriendID;
            TargetFriendID = targetFriendID;
        }
    }
}
