/*
 * Page showing OzFriendshipManagerOfClient's admin control at full width and automatic height in a
 * horizontal flex list.
 */
namespace Ozeki
{
    public class Page_ChatServer_FriendshipsAtClient : OzGPC_List
    {
        public Page_ChatServer_FriendshipsAtClient()
        {
            Orientation = OzListItemType.Horizontal_Flex;

            OzGPC admin = OzFriendshipManagerOfClient.Instance.Admin();
            Add(admin, "100%", "auto");
        }
    }
}
