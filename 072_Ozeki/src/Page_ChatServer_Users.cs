/*
 * Navigation panel for user administration. AddPanelNodes adds three nodes in order: users,
 * availabilities and friendships. Each node pairs a title, description and icon with a newly built
 * page.
 */
namespace Ozeki
{
    public class Page_ChatServer_Users : OzGPC_NavigationPanelWithIcons
    {
        /// <summary>
        /// The base panel is created in server-side content store mode.
        /// </summary>
        public Page_ChatServer_Users() : base(OzContentStoreMode.ServerSide) { }


        protected override void AddPanelNodes()
        {
            AddUsersNode();
            AddAvailabiltiesNode();
            AddFriendshipsNode();
        }
        private void AddUsersNode()
        {
            string title ="Users";
            string description = "A list of users who can login into your chat server";
            // These helpers have no try block, so an exception from a page constructor propagates
            // out of AddPanelNodes.
            Page_ChatServer_UserGrid page_ChatServer_UserGrid = new Page_ChatServer_UserGrid();
            AddNode(CreatePanelNode(title, description, "TwoUsers_TypeIcon.svg", page_ChatServer_UserGrid));
        }
        private void AddAvailabiltiesNode()
        {
            string title = "Availabilities";
            string description = "A list of currently available users and stations";
            Page_ChatServer_Availability page_ChatServer_Availability = new Page_ChatServer_Availability();
            AddNode(CreatePanelNode(title, description, "OzIcon_social_media/037-chat.svg", page_ChatServer_Availability));
        }
        private void AddFriendshipsNode()
        {
            string title = "Friendships";
            string description = "You may setup, delete or block friendships in your chat network";
            Page_ChatServerFriendsTabs page_chatServerFriendsTabs = new Page_ChatServerFriendsTabs();
            AddNode(CreatePanelNode(title, description, "OzP2PUserFriendship.svg", page_chatServerFriendsTabs));
        }

        private void AddConversationsNode()
        {
            string title = "Conversations";
            string description = "View local conversations stored on this host.";
            AddNode(CreatePanelNode(title, description, "OzConversation_TypeIcon.svg", new Page_ChatServer_Conversations()));
        }
    }
}
