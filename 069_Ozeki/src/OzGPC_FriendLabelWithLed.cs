/*
 * Horizontal row pairing a friend's status LED with the friend's label. Both are built from the
 * same friend, and the LED is shifted down 5px to line up with the text.
 */
namespace Ozeki
{
    public class OzGPC_FriendLabelWithLed : OzGPC_List
    {
        private OzFriend _friend;

        public OzGPC_FriendLabelWithLed(OzFriend friend)
        {
            this.Orientation = OzListItemType.Horizontal;
            this.ItemDistance = "0px";

            _friend = friend;

            var led = new OzGPC_FriendStatusIndicationLed(friend);
            led.CSS.Box.MarginTop = "5px";
            led.CSSUpdate();
            this.Add(led);

            this.Add(new OzGPC_FriendLabel(friend));
        }
    }
}
