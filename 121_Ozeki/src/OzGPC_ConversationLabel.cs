/*
 * Shows a conversation as a one-line horizontal item: a group icon or the other participant's type
 * icon, then the display name as seen by the given participant, cut off with an ellipsis past
 * 120px. Callers can turn bold on and off for the name, and Dispose releases the name label before
 * the base list.
 */
namespace Ozeki
{
    public class OzGPC_ConversationLabel : OzGPC_List
    {
        private OzGPC_Label _nameLbl;
        public OzGPC_ConversationLabel(OzFriend myself, OzConversation conversation)
        {
            Orientation = OzListItemType.Horizontal;
            ItemDistance = "0px";
            AddClass("chatFriend");

            OzGPC icon = createIcon(conversation, myself);
            Add(icon);

            _nameLbl = createNameLabel(conversation.GetDisplayName(myself));
            Add(_nameLbl);
        }

        private OzGPC createIcon(OzConversation conv, OzFriend myself)
        {
            // Groups share one fixed icon; a one-to-one conversation uses the other participant's
            // icon, found relative to myself.
            if (conv.IsGroup)
            {
                return new OzGPC_ChatFriendIcon("users3.svg");
            }
            else 
            { 
                return new OzGPC_FriendTypeIcon(conv.OtherParticipant(myself));
            }
        }

        private OzGPC_Label createNameLabel(string name)
        {
            OzGPC_Label nameLbl = new OzGPC_Label(name)
            {
                CSS = {
                    Text = {
                        FontSize = "14px",
                        WhiteSpace = TextWhiteSpace.Nowrap
                    },
                    Basic = {
                        TextOverflow = BasicUITextOverflow.Ellipsis
                    },
                    Box = {
                        MaxWidth = "120px",
                        Overflow = BoxOverflow.Hidden,
                        MarginLeft =  "6px"
                    }
                }
            };
            nameLbl.CSSUpdate();
            return nameLbl;
        }

        public void AddCSSFontWeightBold()
        {
            // Refresh sends the style change to the already rendered label.
            _nameLbl.CSS.Text.FontWeight = OzFontWeight.Bold;
            _nameLbl.CSSUpdate();
            _nameLbl.Refresh();
        }

        public void RemoveCSSFontWeight()
        {
            // Removes the property rather than setting normal weight, so any inherited weight
            // applies again.
            _nameLbl.CSS.Text.RemoveCSS(TextPropertiesEnum.FontWeight);
            _nameLbl.CSSUpdate();
            _nameLbl.Refresh();
        }

        /// <summary>
        /// The IsDisposed test is repeated inside SYNC so only one caller disposes the name label
        /// and the base list.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                disposeNameLbl();

                base.Dispose();
            }
        }

        private void disposeNameLbl()
        {
            if (_nameLbl == null)
                return;

            _nameLbl.Dispose();
            _nameLbl = null;
        }
    }
}
