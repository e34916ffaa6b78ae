/*
 * Removes a friend. A remote account asks the chat network first and stops if the network refuses;
 * then the friendship and the two-person conversation are removed locally. RemoveFriendshipLocally
 * is the public entry for that local cleanup alone.
 */
namespace Ozeki
{
    partial class OzChatAccount
    {
        public void DeleteFriend(OzFriend friend )
        {
            var myFriend = this.ToFriend();

            if (!IsLocalAccount())
            {
                if (!OzFeatureP2P.ChatNetwork.FriendDel(this, friend, out string errorMessage))
                {
                    OzLogger.Log(LogSource, LogLevel.Error, "Could not delete friend: " + friend.ToString() + ". " + errorMessage);
                    return;
                }
            }

            RemoveFriendshipLocally(myFriend, friend);
        }

        public void RemoveFriendshipLocally(OzFriend friend1, OzFriend friend2)
        {
            removeFriendShip(friend1, friend2);
            removeConversation(friend1, friend2);
        }

        /// <summary>
        /// If no friendship exists between the two friends, nothing is removed.
        /// </summary>
        private void removeFriendShip(OzFriend friend1, OzFriend friend2)
        {
            OzFriendship f = OzFriendshipManagerOfClient.Instance.FindFriendship(friend1, friend2);
            if (f == null)
                return;
            OzFriendshipManagerOfClient.Instance.Remove(f);
        }

        /// <summary>
        /// The conversation is identified by the list of its two participants.
        /// </summary>
        private void removeConversation(OzFriend initiatingUser, OzFriend targetUser)
        {
            var conv = new System.Collections.Generic.List<OzFriend> { initiatingUser, targetUser };
            OzConversationManagerLocal.Instance.RemoveConversation(conv);
        }
    }
}
