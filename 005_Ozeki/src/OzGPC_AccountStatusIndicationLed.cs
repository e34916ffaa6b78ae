/*
 * Status indicator that shows one of two images according to the session's "ValmeNiaID" value.
 * Each render (IndexB) binds the control to the request's session, then picks the image from what
 * is currently stored. While bound, a data-updated handler switches the image live whenever that
 * key changes. The bound session is the only shared state, and Dispose detaches the handler under
 * the SYNC lock.
 */
namespace Ozeki
{
    /// <summary>
    /// Shows the online or offline image depending on whether the session holds a "ValmeNiaID"
    /// entry, and follows later changes to it.
    /// </summary>
    public class OzGPC_AccountStatusIndicationLed : OzGPC_List
    {
        private string _onlineImg;
        private string _offlineImg;
        private OzHttpSession _session;

        /// <summary>
        /// The image file names default to the two status icons, and callers may pass others.
        /// </summary>
        public OzGPC_AccountStatusIndicationLed(string onlineImg = "OzOnline.png", string offlineImg = "OzOffline.png")
        {
            _onlineImg = onlineImg;
            _offlineImg = offlineImg;
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            // Subscribing before drawing means updates that arrive after this render are caught.
            setupSession(r.Session);
            displayLabel(r.Session);
            base.IndexB(r);
        }

        private void setupSession(OzHttpSession s)
        {
            // If this is the same session as the last render, the handler is already attached;
            // returning here avoids adding it twice, which would run each update twice.
            if (_session == s)
            {
                return;
            }
            // Detaching from the previous session stops it from driving this control.
            if (_session != null)
            {
                _session.OnSessionDataUpdated -= S_OnSessionDataUpdated;
            }
            _session = s;
            _session.OnSessionDataUpdated += S_OnSessionDataUpdated;
        }

        private void S_OnSessionDataUpdated(object sender, OzEventArgs<string, object> e)
        {
            // Only changes to the "ValmeNiaID" key matter, and other session keys are ignored.
            if (e.Item1 != "ValmeNiaID")
            {
                return;
            }

            // The cast assumes the stored value is a string, and a null or "" value means signed
            // out. A non-string value would throw on this cast.
            if (string.IsNullOrEmpty((string)e.Item2))
            {
                GoOffline();
            }
            else
            {
                GoOnline();
            }
        }

        private void displayLabel(OzHttpSession s)
        {
            string ownerName;
            // The choice rests only on whether the entry exists; the stored value is not inspected
            // here.
            if (!s.TryGetPersistentSessionData("ValmeNiaID", out ownerName))
            {
                GoOffline();
            }
            else
            {
                GoOnline();
            }
        }

        private void GoOnline()
        {
            // Clear(false) removes the previous image so exactly one image is shown, and Refresh
            // updates the rendered control.
            Clear(false);
            Add(new OzGPC_Image(_onlineImg));
            Refresh();
        }

        private void GoOffline()
        {
            Clear(false);
            Add(new OzGPC_Image(_offlineImg));
            Refresh();
        }

        public override void Dispose()
        {
            // This is double-checked: a quick exit without the lock, then a recheck inside SYNC,
            // so concurrent Dispose calls unsubscribe and dispose the base only once.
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

            // Clearing the reference means a later setupSession treats any session as new.
            _session = null;
        }
    }
}
