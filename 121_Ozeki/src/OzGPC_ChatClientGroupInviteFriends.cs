/*
 * Group editor for inviting friends to an existing conversation: the conversation's name is shown
 * but locked, and only friends who are not yet participants are listed.
 */
namespace Ozeki
{
    internal class OzGPC_ChatClientGroupInviteFriends : OzGPC_ChatClientGroupEditor
    {
        /// <summary>
        /// Constructor for OzGPC_ChatClientGroupInviteFriends class.
        /// </summary>
        /// <param name="account">The OzChatAccount instance.</param>
        public OzGPC_ChatClientGroupInviteFriends(OzChatAccount account, OzConversation conversation) : base(account, conversation) {
            SetGroupName(conversation.DisplayName);
        }
        
        protected override bool IsFriendAllowedToList(OzFriend friend) {
            return !Conversation.ParticipantExists(friend);
        }
    }
}
