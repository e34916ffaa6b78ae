/*
 * Shows a connection's type icon that gains a shared overlay while the connection's share power
 * reports it as shared, and navigates to the connection's page when clicked. The constructor
 * subscribes to the share power's shared and unshared events, but not for users or connections
 * without that power. Both events go to one handler that re-evaluates the overlay and refreshes.
 * Each render through IndexB also re-evaluates the overlay, refreshing only when the request
 * forces it, and Dispose detaches all handlers under the SYNC lock before the base class disposes.
 */
using System;

namespace Ozeki
{
    public class OzGPC_ConnectionTypeIcon_WithSharedIndication : OzGPC_Icon
    {
        /// <summary>
        /// The connection whose share state and URL drive this icon; it is set once in the
        /// constructor.
        /// </summary>
        private OzC C;

        public OzGPC_ConnectionTypeIcon_WithSharedIndication(OzC c) : this(c, true)
        {
        }

        public OzGPC_ConnectionTypeIcon_WithSharedIndication(OzC c, bool isMini) : base(c.GetType(), isMini)
        {
            Resolution(24);
            C = c;
            // Users are excluded here, so a user's icon never reacts to share events.
            if (!(c is OzUser) && C.PowerHost.HasPower<OzPowerShare>())
            {
                C.PowerHost.GetPower<OzPowerShare>().OnShared += ConnectionManagement_Shared;
                C.PowerHost.GetPower<OzPowerShare>().OnUnShared += ConnectionManagement_Shared;
            }
            JS.Script.InitScript();

            JS.OnClick += Icon_OnClick;
        }

        /// <summary>
        /// A connection with no URL ignores the click; otherwise its URL is turned into a redirect
        /// address for the current request by the details button helper.
        /// </summary>
        private void Icon_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            var url = C.GetURL();
            if (url == null) return;
            var urlRedirect = OzGPC_Button_Details.GetUrl(e.Request, url);
            e.Response.NavigateTo(urlRedirect);
        }

        /// <summary>
        /// Both shared and unshared events end here; SetOverlay works out which state applies, so
        /// one handler serves both events.
        /// </summary>
        private void ConnectionManagement_Shared(object sender, EventArgs e)
        {
            SetOverlay(true);
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            if (C != null)
                SetOverlay(r.ForceRefresh);
            base.IndexB(r);
        }

        /// <summary>
        /// When shared, the overlay is added. When not shared, existing overlays are removed only
        /// on refresh, so a plain render keeps what is there: with refresh false and an unshared
        /// connection, nothing changes and Refresh is not called.
        /// </summary>
        private void SetOverlay(bool refresh)
        {
            if (C.PowerHost.HasPower<OzPowerShare>() && C.PowerHost.GetPower<OzPowerShare>().IsShared())
            {
                OverLay("Share_colored.svg");
            }
            else
            if (refresh)
                RemoveOverLays();

            if (refresh)
                this.Refresh();
        }

        public override void Dispose()
        {
            if (IsDisposed) return;

            lock (SYNC)
            {
                // Checked again inside the lock so that two concurrent Dispose calls detach the
                // handlers only once.
                if (IsDisposed) return;

                if (C != null && C.PowerHost.HasPower<OzPowerShare>())
                {
                    C.PowerHost.GetPower<OzPowerShare>().OnShared -= ConnectionManagement_Shared;
                    C.PowerHost.GetPower<OzPowerShare>().OnUnShared -= ConnectionManagement_Shared;
                }
                if (JS != null) JS.OnClick -= Icon_OnClick;

                base.Dispose();
            }
        }
    }
}
