/*
 * Horizontal UI element that shows a friend as a type icon followed by a name block. The block
 * holds a name label and a smaller grey domain label, each with a tooltip of the connection ID,
 * optional address and station ID. The shown name and domain are chosen from the friend's Address,
 * Name, ConnectionID and StationID. A localhost domain is replaced by the station name or ID,
 * because localhost alone cannot tell stations apart. setBold and clearBold toggle the weight of
 * the name block, and Dispose releases the friend and both labels once, under the SYNC lock.
 */
namespace Ozeki
{
    using System;

    public class OzGPC_FriendLabel : OzGPC_List
    {
        //-------------------------------------------------------------
        #region Fields
        //-------------------------------------------------------------
        private OzFriend Friend = null;
        /// <summary>
        /// Built in the constructor; setBold and clearBold style this block.
        /// </summary>
        private OzGPC_List _nameLabel = null;

        /// <summary>
        /// Public so that outside code can reach the domain label; createNameLabel sets it.
        /// </summary>
        public OzGPC DomainLabel = null;
        #endregion
        //-------------------------------------------------------------
        #region Construct
        //-------------------------------------------------------------
        public OzGPC_FriendLabel(OzFriend friend)
        {
            // Must be set before createNameLabel runs, because determineNameAndDomainText reads
            // this field as well as its friend parameter.
            this.Friend = friend;

            this.Orientation = OzListItemType.Horizontal;
            this.AddClass("chatFriend");
            this.ItemDistance = "0px";

            var icon = new OzGPC_FriendTypeIcon(friend);
            this.Add(icon);

            // createNameLabel already assigns _nameLabel itself; this line stores the same object
            // again.
            _nameLabel = this.createNameLabel(friend);
            this.Add(_nameLabel);
        }

        public void setBold()
        {
            // The CSS change needs both CSSUpdate and Refresh before it shows.
            _nameLabel.CSS.Text.FontWeight = OzFontWeight.Bold;
            _nameLabel.CSSUpdate();
            _nameLabel.Refresh();
        }

        public void clearBold()
        {
            // Removing the property, rather than setting normal weight, lets the inherited font
            // weight apply again.
            _nameLabel.CSS.Text.RemoveCSS(TextPropertiesEnum.FontWeight);
            _nameLabel.CSSUpdate();
            _nameLabel.Refresh();
        }
        #endregion
        //-------------------------------------------------------------
        #region Friend name things
        //-------------------------------------------------------------
        private OzGPC_List createNameLabel(OzFriend friend)
        {
            // Determine what we will show.
            string friendName;
            string friendDomain;
            this.determineNameAndDomainText(friend, out friendName, out friendDomain);

            string popup = friend.GetConnectionIDWithOptionalAddress() + "@" + friend.StationID;

            // The domain is passed by ref because the name label may take a domain split off from
            // the name and replace the domain text with it.
            var name = this.createNameLabel(friendName, ref friendDomain, popup);
            DomainLabel = this.createDomainLabel(friendDomain, popup);

            _nameLabel = new OzGPC_List() { ItemDistance = "0" };

            _nameLabel.AddItems(new OzGPC[]
            {
                name,
                DomainLabel,
            });

            return _nameLabel;
        }

        private void determineNameAndDomainText(OzFriend friend, out string friendName, out string friendDomain)
        {
            // The Address is shown only when it differs from ConnectionID and is neither empty nor
            // "%"; otherwise the name comes from ConnectionID.
            if (Friend.Address != Friend.ConnectionID && !string.IsNullOrEmpty(friend.Address) && friend.Address != "%")
            {
                // Address maybe:
                // Username
                // Username@Domain
                // Username@Station
                // Username@Domain@Station

                friendName = Friend.Address;
                // A non-blank Name wraps the address: Name "N" with Address "a@d" gives "N (a@d)".
                if (!string.IsNullOrEmpty(Friend.Name) && !string.IsNullOrEmpty(Friend.Name.Trim()))
                    friendName = Friend.Name + " (" + friendName + ")";

                friendDomain = Friend.ConnectionID;
                // A localhost connection ID gets "@" plus the station ID appended, so it can be
                // told apart.
                if (CyneTraStrings.GetDomain(Friend.ConnectionID) == "localhost")
                    friendDomain += "@" + friend.StationID;
            }
            else
            {
                // The default is the user part of ConnectionID; a non-blank Name replaces it.
                friendName = CyneTraStrings.GetUsername(Friend.ConnectionID);

                if (!string.IsNullOrEmpty(Friend.Name) && !string.IsNullOrEmpty(Friend.Name.Trim()))
                    friendName = Friend.Name;

                friendDomain = CyneTraStrings.GetDomain(Friend.ConnectionID);
                if (friendDomain == "localhost")
                {
                    // localhost could not be used to identify a remote station remote
                    // so let's see what we can find...
                    if (friend.StationID == OzFeatureMyComputer.StationID)
                        friendDomain = "localhost";
                    else
                    {
                        // 'this' friend is a remote station
                        string niceStationID;
                        // For a remote station, its nice station ID is shown when one is known;
                        // otherwise the raw station ID is appended.
                        if (OzP2PRemoteStationManager.Instance.GetNiceStationID(friend.StationID,
                            out niceStationID))
                        {
                            // nice station id found
                            // for example: LocalNetworkServer1
                            friendDomain = niceStationID;
                        }
                        else
                        {
                            // no nice station id available
                            // show the GUID, at least...
                            friendDomain += "@" + friend.StationID;
                        }
                    }
                }
            }
        }

        private OzGPC createNameLabel(string name, ref string domain, string popup)
        {
            if (!string.IsNullOrEmpty(name))
            {
                // "[at]" is turned into "@" before parsing, so both spellings split the same way.
                name = name.Replace("[at]", "@");

                string u;
                string d;
                string s;

                CyneTraStrings.GetUsernameAndDomainAndStation(name, out u, out d, out s);
                // Avoids showing the domain twice. For example, name "u@d" with domain "d" shows
                // "u", with "d" in the domain label; a URL domain is also replaced by the parsed
                // domain.
                if (d == domain || domain.StartsWith("http"))
                {
                    name = u;
                    domain = d;
                }
            }

            OzGPC label = new OzGPC_Label(name);
            label.CSS.Text.FontSize = "14px";
            label.CSS.Text.WhiteSpace = TextWhiteSpace.Nowrap;
            label.CSS.Basic.TextOverflow = BasicUITextOverflow.Ellipsis;
            // The name stays on one line, capped at 120px, and is cut with an ellipsis.
            label.CSS.Box.MaxWidth = "120px";
            label.CSS.Box.Overflow = BoxOverflow.Hidden;
            label.CSS.Box.MarginLeft = "6px";
            label.CSSUpdate();
            OzGPCEx_ToolTip.AddToolTip(label, popup);

            return label;
        }

        private OzGPC createDomainLabel(string domain, string popup)
        {
            // Smaller grey text; the 15 passed to OzGPC_LabelShortened limits how much of the
            // domain is shown.
            OzGPC label = new OzGPC_LabelShortened(domain, 15);
            label.CSS.Box.MarginLeft = "6px";
            label.CSS.Text.FontSize = "9px";
            label.CSS.Color.ColorStr = "#999";
            label.CSSUpdate();
            OzGPCEx_ToolTip.AddToolTip(label, popup);

            return label;
        }
        #endregion
        //-------------------------------------------------------------
        #region Dispose
        //-------------------------------------------------------------
        public override void Dispose()
        {
            // Checked again inside the lock, so two concurrent calls cannot dispose the labels
            // twice.
            if (this.IsDisposed)
            { /* Do nothing, object is already disposed of */ }
            else
            {
                lock (SYNC)
                {
                    if (this.IsDisposed)
                    { /* Do nothing. */ }
                    else
                    {
                        // The friend reference is dropped first, then each label is disposed and
                        // nulled; the null checks make a repeated call harmless.
                        this.disposeFriend();
                        this.disposeFriendLabel();
                        this.disposeDomainLabel();
                    }
                }
            }
        }

        private void disposeFriend()
        {
            Friend = null;
        }

        private void disposeFriendLabel()
        {
            if (_nameLabel == null)
            { /* do nothing */ }
            else
            {
                _nameLabel.Dispose();
                _nameLabel = null;
            }
        }

        private void disposeDomainLabel()
        {
            if (DomainLabel == null)
            { /* do nothing */ }
            else
            {
                DomainLabel.Dispose();
                DomainLabel = null;
            }
        }
        #endregion
    }
} // EOF namespace Ozeki
