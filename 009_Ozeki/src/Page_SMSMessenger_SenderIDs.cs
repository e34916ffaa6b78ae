/*
 * Shows the current session user's sender ID list as an admin view, or a notice when sender ID
 * customization is locked. Each Index request compares the session user with the last user shown
 * and rebuilds the content on a change. The check and the base render run under one lock, so two
 * requests cannot interleave a switch and a render.
 */
using System;
using System.Linq;

namespace Ozeki
{
    public class Page_SMSMessenger_SenderIDs : OzGPC_Container
    {
        string _currentUserID;
        OzC _currentUser;
        private readonly object _userLock = new object();

        public Page_SMSMessenger_SenderIDs()
        {
            CSS.Box.Width = "100%";
            CSSUpdate();
        }

        private void displaySenderIDManager()
        {
            if(!isSenderIDCustomizationAllowed())
            {
                this.Content = senderIDCustomizationDisabled();
                this.Refresh();
                return;
            }

            OzItemManager items = OzSMSSenderIDManager.FindOrCreateSenderIDManager(_currentUserID);
            this.Content = items.Admin();
            this.Refresh();
        }

        /// <summary>
        /// Returns false only when the user has a sender ID power whose address list is non-empty.
        /// No user, no such power, or an empty list all allow customization.
        /// </summary>
        private bool isSenderIDCustomizationAllowed()
        {
            OzC conn = _currentUser;
            if (conn == null)
            {
                return true;
            }

            if (!conn.PowerHost.HasPower<OzPowerSenderID>())
            {
                return true;
            }

            if (conn.PowerHost.GetPower<OzPowerSenderID>().GetAddressList().Count == 0)
            {
                return true;
            }

            return false;
        }

        private OzGPC senderIDCustomizationDisabled()
        {
            return new OzGPC_Label()
            {
                Text = "Sender ID customization is disabled by admin",
            };
        }

        public override OzHttpRespPage Index(OzHttpRequestParams r)
        {
            lock (_userLock)
            {
                // Content is rebuilt only when the session user differs from the last one, so
                // repeat requests by the same user reuse the existing view.
                if (r.Session.UserID != _currentUserID)
                {
                    switchUser(r.Session.UserID);
                }

                return base.Index(r);
            }
        }

        /// <summary>
        /// An unknown user clears the stored ID, so the next request by any user triggers another
        /// lookup.
        /// </summary>
        private void switchUser(string userID)
        {
            _currentUser = OzConnectionManager.Instance.FindItem(userID);
            if (_currentUser == null)
            {
                _currentUserID = null;
                this.Content = new OzGPC_Label("User not found: " + userID);
                this.Refresh();
                return;
            }

            _currentUserID = userID;
            displaySenderIDManager();
        }
    }
}
