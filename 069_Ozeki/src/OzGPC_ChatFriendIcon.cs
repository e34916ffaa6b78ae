/*
 * Chat UI element that renders a fixed 24×24 friend icon image tag for the given icon path, built
 * once in the constructor.
 */
namespace Ozeki
{
    public class OzGPC_ChatFriendIcon : OzGPC_Null
    {
        private readonly string _iconPath;
        public OzGPC_ChatFriendIcon(string iconpath)
        {
            _iconPath = "<img class=\"chatFriendIcon\" width=\"24px\" height=\"24px\" src=\"" + iconpath + "\">";
        }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            return _iconPath;
        }
    }
}
