/*
 * Renders a fixed-size 24 by 24 image tag for a chat friend's icon. The HTML is built once in the
 * constructor and returned unchanged on every render.
 */
namespace Ozeki {
	public class OzGPC_ChatFriendIcon: OzGPC_Null {
		readonly string _iconPath;
		public OzGPC_ChatFriendIcon(string iconpath) {
			_iconPath = "<img class=\"chatFriendIcon\" width=\"24px\" height=\"24px\" src=\""+iconpath+"\">";
		}
		
		public override string GetHTML(OzHttpRequestParams req=null) {
			return _iconPath;
		}
	}
}
