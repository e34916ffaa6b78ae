/*
 * Builds a horizontal row showing a chat account's availability: a status LED, a friend-type icon
 * and a bold title label. When no account is given, the row holds only a "Not connected" label.
 */
using Ozeki.Web;

namespace Ozeki
{
	public class OzGPC_AccountAvailabilityLabel : OzGPC_List
	{
		public OzGPC_AccountAvailabilityLabel(OzChatAccount account, string title)
		{
			this.Orientation = OzListItemType.Horizontal;
			this.ItemDistance = "2px";

			if (null == account) {
				this.Add(new OzGPC_Label("Not connected"));
				return;
			}

			// The LED and the type icon are both built from this friend view of the account.
			OzFriend friend = account.ToFriend();

			OzGPC_FriendStatusIndicationLed statusInd =
				new OzGPC_FriendStatusIndicationLed(friend);
			statusInd.CSS.Box.MarginTop = "5px";
			statusInd.CSSUpdate();
			this.Add(statusInd);

			this.AddClass("chatFriend");

			OzGPC_FriendTypeIcon typeIcon = new OzGPC_FriendTypeIcon(friend);
			this.Add(typeIcon);

			OzGPC_Label label = new OzGPC_Label(title);
			label.CSS.Box.MarginTop = "5px";
			label.CSS.Text.FontWeight = OzFontWeight.Bolder;
			label.CSSUpdate();

			this.Add(label);
		}

	}
}
