/*
 * Shows a friend's status LED, moved down 5px, before that friend's label in one horizontal row
 * with no gap.
 */
namespace Ozeki
{
	public class OzGPC_FriendLabelWithLed : OzGPC_List
	{
		private OzFriend _friend;

		public OzGPC_FriendLabelWithLed(OzFriend friend)
		{
			base.Orientation = OzListItemType.Horizontal;
			base.ItemDistance = "0px";
			_friend = friend;

			var led = new OzGPC_FriendStatusIndicationLed(friend);
			led.CSS.Box.MarginTop = "5px";
			led.CSSUpdate();
			Add(led);
			Add(new OzGPC_FriendLabel(friend));
		}
	}
}
