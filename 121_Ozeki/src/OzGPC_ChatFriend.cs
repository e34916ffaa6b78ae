/*
 * Builds a clickable horizontal list item for one friend. It shows a status LED followed by the
 * friend's label. A Blocked flag is shown through two CSS marker classes.
 */
namespace Ozeki
{
    public class OzGPC_ChatFriend : OzGPC_List
    {
        /// <summary>
        /// Both constructors share this method. Layout and styling are set first. The friend is
        /// stored next, and Blocked is set to false so the unblock class is applied before the two
        /// children are added.
        /// </summary>
        private void init(OzFriend friend)
        {
            this.Orientation = OzListItemType.Horizontal;
            this.AddClass("chatFriend");
            this.CSS.Basic.Cursor = BasicUICursor.Pointer;
            this.ItemDistance = "5px";
            this.SocketLinkEnabled = true;
            this.JS.Script.InitScript();


            Friend = friend;
            Blocked = false;

            AvailabilityLed = new OzGPC_FriendStatusIndicationLed(friend);
            this.Add(AvailabilityLed);

            FriendLabel = new OzGPC_FriendLabel(friend);
            this.Add(FriendLabel);
        }

        private const string OzHideChatBlock = "OzHideChatBlock";
        private const string OzHideChatUnBlock = "OzHideChatUnBlock";

        public OzGPC_FriendStatusIndicationLed AvailabilityLed;
        public OzFriend Friend;
        public OzGPC_FriendLabel FriendLabel;
        private bool _blockUser;
        /// <summary>
        /// Setting Blocked adds one marker class and removes the other, so only one is present.
        /// RefreshClass then pushes the new class list. Setting the same value again still re-adds
        /// the class and refreshes.
        /// </summary>
        public bool Blocked
        {
            get { return _blockUser; }
            set
            {
                _blockUser = value;
                if (_blockUser)
                {
                    this.AddClass(OzHideChatBlock);
                    this.RemoveClass(OzHideChatUnBlock);
                }
                else
                {
                    this.AddClass(OzHideChatUnBlock);
                    this.RemoveClass(OzHideChatBlock);
                }

                this.RefreshClass();
            }
        }

        public override string ToString()
        {
            return Friend.ToString();
        }

        /// <summary>
        /// Wraps the name@domain string in a new OzFriend before building the item.
        /// </summary>
        public OzGPC_ChatFriend(string nameAtDomain)
        {
            OzFriend f = new OzFriend(nameAtDomain);
            init(f);
        }

        public OzGPC_ChatFriend(OzFriend friend)
        {
            init(friend);
        }

        /// <summary>
        /// Double-checked disposal. The unlocked test skips the lock when the item is already
        /// disposed. The test under SYNC stops two threads from both disposing. The children are
        /// released before base.Dispose.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                disposeAvailabilityImage();
                disposeFriendLabel();
                base.Dispose();
            }
        }

        /// <summary>
        /// Null-checks and then clears the field, so a second call does nothing. disposeFriendLabel
        /// follows the same pattern.
        /// </summary>
        private void disposeAvailabilityImage()
        {
            if (AvailabilityLed == null)
            {
                return;
            }
            AvailabilityLed.Dispose();
            AvailabilityLed = null;
        }

        private void disposeFriendLabel()
        {
            if (FriendLabel == null)
            {
                return;
            }
            FriendLabel.Dispose();
            FriendLabel = null;
        }
    }
}
