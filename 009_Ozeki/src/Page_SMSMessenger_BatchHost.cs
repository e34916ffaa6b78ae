/*
 * Hosts the SMS batch page for the session's user, looking up that user's connection and
 * rebuilding the page whenever the user changes or a display is requested.
 */
using Ozeki;
using System;
using System.Linq;

namespace Ozeki
{
    class Page_SMSMessenger_BatchHost : OzGPC_Container
    {
        /// <summary>
        /// Connection found for _currentUserID, passed to each rebuilt page.
        /// </summary>
        OzC C;
        string _currentUserID;

        public Page_SMSMessenger_BatchHost()
        {
            this.CSS.Box.Width = "100%";
            this.CSS.Box.Height = "100%";
            this.CSSUpdate();
        }

        /// <summary>
        /// Compares the session user with the cached one on every request, so a different user gets
        /// a fresh lookup and a new page before the base handling runs.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            if (r.Session.UserID != _currentUserID)
            {
                switchUser(r.Session.UserID);
            }

            base.IndexB(r);
        }

        private void switchUser(string userID)
        {
            C = OzConnectionManager.Instance.FindItem(userID);

            if (C == null)
            {
                // Clearing the id makes the next request from this user repeat the lookup.
                _currentUserID = null;
                this.Content = new OzGPC_Label("User not found: userID");
                return;
            }

            _currentUserID = userID;

            buildScreenForUser(C);
        }

        public override void DisplayRequested(OzHttpRequestParams e)
        {
            buildScreenForUser(C);
        }

        private void buildScreenForUser(OzC C)
        {
            this.Content = new Page_SMSMessenger_Batch(C);

            this.Refresh();
        }
    }
}
