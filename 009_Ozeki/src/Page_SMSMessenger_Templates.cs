/*
 * Shows the session user's SMS template list as an admin view. Each Index request rebuilds the
 * content only when the session user changed since the last render, and does so under a lock
 * together with the render itself.
 */
using System;
using System.Linq;

namespace Ozeki
{
    public class Page_SMSMessenger_Templates : OzGPC_Container
    {
        string _currentUserID;
        OzC _currentUser;
        readonly object _userLock = new object();
        
        public Page_SMSMessenger_Templates()
        {
            CSS.Box.Width = "100%";
            CSSUpdate();
        }

        private void displayTemplateManager()
        {
            OzItemManager items = OzSMSTemplateManager.FindOrCreateTemplateManager(_currentUserID);
            this.Content = items.Admin();
            this.Refresh();
        }

        public override OzHttpRespPage Index(OzHttpRequestParams r)
        {
            lock (_userLock)
            {
                if (r.Session.UserID != _currentUserID)
                {
                    switchUser(r.Session.UserID);
                }

                return base.Index(r);
            }
        }

        /// <summary>
        /// An unknown user clears the stored ID and shows a label, so the next request tries the
        /// lookup again.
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
            displayTemplateManager();
        }
    }
}
