/*
 * Renders a horizontal header strip of three items: a status icon, a user-type icon and a text
 * label showing either the "ValmeNiaID" value in bold or "Please login". On each request, IndexB
 * first binds the control to that request's session, then rebuilds the items from the session's
 * persistent data, then renders. Between requests, the session's OnSessionDataUpdated event
 * rebuilds the items when that key changes. Dispose detaches from the session under the SYNC lock.
 */
namespace Ozeki
{
    /// <summary>
    /// Header label showing an online icon and the account id when "ValmeNiaID" is set in the
    /// session, and "Please login" otherwise.
    /// </summary>
    public class OzGPC_ValmeNia_UserLabel : OzGPC_List
    {
        /// <summary>
        /// Status icon file names, chosen by GoOnline and GoOffline; the user-type icon and the
        /// text sizes are fixed in those methods.
        /// </summary>
        private string _onlineImg;
        private string _offlineImg;
        /// <summary>
        /// The session whose update event is subscribed. It is replaced when a request arrives with
        /// a different session and set to null by Unsubscribe.
        /// </summary>
        private OzHttpSession _session;

        public OzGPC_ValmeNia_UserLabel()
        {
            Orientation = OzListItemType.Horizontal;
            ItemDistance = "2px";
            _onlineImg = "OzOnline.png";
            _offlineImg = "OzOffline.png";
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            // Subscribing first means any later change to the session data also reaches the label,
            // not only the value read by displayLabel.
            setupSession(r.Session);
            displayLabel(r.Session);
            base.IndexB(r);
        }

        private void setupSession(OzHttpSession s)
        {
            // The same session arrives on every request; returning here keeps the handler from
            // being attached twice, which would make it run twice per update.
            if (_session == s)
            {
                return;
            }

            if (_session != null)
            {
                // Detaching from the old session stops its updates from rebuilding a label that
                // now shows a different session.
                _session.OnSessionDataUpdated -= S_OnSessionDataUpdated;
            }

            _session = s;

            _session.OnSessionDataUpdated += S_OnSessionDataUpdated;
        }

        private void S_OnSessionDataUpdated(object sender, OzEventArgs<string, object> e)
        {
            // Only changes to "ValmeNiaID" matter; other session keys are ignored.
            if (e.Item1 != "ValmeNiaID")
            {
                return;
            }

            // This is a direct cast, so a non-string value throws. A null or empty id takes the
            // offline branch below.
            string id = (string)e.Item2;

            if (string.IsNullOrEmpty(id))
            {
                GoOffline();
                return;
            }

            GoOnline(id);
        }

        private void displayLabel(OzHttpSession s)
        {
            string id;

            // A missing key and an empty value are treated alike, so both show the offline layout.
            if (!s.TryGetPersistentSessionData("ValmeNiaID", out id)
                || string.IsNullOrEmpty(id))
            {
                GoOffline();
                return;
            }

            string userDisplayName = id;
            GoOnline(userDisplayName);
        }

        private void GoOnline(string username)
        {
            // The strip is emptied before adding the three items, so repeated calls replace the
            // items instead of stacking them.
            Clear(false);

            OzGPC_Image onlineImage = new OzGPC_Image(_onlineImg);
            onlineImage.CSS.Box.MarginTop = "5px";
            onlineImage.CSS.Box.Width = "16px";
            onlineImage.CSS.Box.Height = "16px";
            onlineImage.CSSUpdate();
            Add(onlineImage);

            OzGPC_Image userTypeIcon = new OzGPC_Image("User_TypeIcon.svg");
            userTypeIcon.CSS.Box.Width = "24px";
            userTypeIcon.CSS.Box.Height = "24px";
            userTypeIcon.CSSUpdate();
            Add(userTypeIcon);

            OzGPC_Label l = new OzGPC_Label(username);
            l.CSS.Box.MarginTop = "5px";
            l.CSS.Text.FontWeight = OzFontWeight.Bold;
            l.CSSUpdate();
            Add(l);

            this.Refresh();
        }

        private void GoOffline()
        {
            Clear(false);

            OzGPC_Image onlineImage = new OzGPC_Image(_offlineImg);
            onlineImage.CSS.Box.MarginTop = "5px";
            onlineImage.CSS.Box.Width = "16px";
            onlineImage.CSS.Box.Height = "16px";
            onlineImage.CSSUpdate();
            Add(onlineImage);

            OzGPC_Image userTypeIcon = new OzGPC_Image("User_TypeIcon.svg");
            userTypeIcon.CSS.Box.Width = "24px";
            userTypeIcon.CSS.Box.Height = "24px";
            userTypeIcon.CSSUpdate();
            Add(userTypeIcon);

            OzGPC_Label l = new OzGPC_Label("Please login");
            l.CSS.Box.MarginTop = "5px";
            l.CSS.Text.FontWeight = OzFontWeight.Normal;
            l.CSSUpdate();
            Add(l);

            this.Refresh();
        }

        public override void Dispose()
        {
            // The check outside the lock skips locking once disposed. The repeat inside the lock
            // means two concurrent calls unsubscribe and dispose only once.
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

                // Unsubscribing before base.Dispose keeps session updates from reaching a disposed
                // control.
                Unsubscribe();

                base.Dispose();
            }
        }

        private void Unsubscribe()
        {
            if (_session != null)
            {
                _session.OnSessionDataUpdated -= S_OnSessionDataUpdated;
            }

            _session = null;
        }
    }
}
