/*
 * Page showing OzFriendManagerOfClient's admin control at full width and automatic height in a
 * horizontal flex list.
 */
namespace Ozeki
{
    public class Page_ChatServer_FriendsAtClient : OzGPC_List
    {
        public Page_ChatServer_FriendsAtClient()
        {
            Orientation = OzListItemType.Horizontal_Flex;

            OzGPC admin = OzFriendManagerOfClient.Instance.Admin();
            Add(admin, "100%", "auto");
        }
    }
}
