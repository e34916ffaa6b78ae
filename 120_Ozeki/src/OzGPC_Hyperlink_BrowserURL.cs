/*
 * Shows the browser remote URL as a link and keeps it current. Both network address changes and
 * each IndexB rendering recompute the URL, and the link is rewritten only when the URL differs
 * from the displayed text. The href carries an extra string from the no-cache helper, while the
 * visible text stays the plain URL.
 */
using Ozeki.Core;
using Ozeki.Core.Html.Static;

namespace Ozeki
{
    public class OzGPC_Hyperlink_BrowserURL : OzGPC_Hyperlink
    {
        public OzGPC_Hyperlink_BrowserURL()
            : base(OzWebserverGui.Instance.GetBrowserRemoteURL())
        {
            OzNetworkInfo.Instance.OnNetworkAddressChanged += OzNetworkInfo_OnNetworkAddressChanged;
        }

        private void OzNetworkInfo_OnNetworkAddressChanged(object sender, OzEventArgs<string> e)
        {
            IpDisplayRefresh();
        }

        private void IpDisplayRefresh()
        {
            string newLoginURL = OzWebserverGui.Instance.GetBrowserRemoteURL();

            // The comparison uses Text rather than Href because Href has the extra suffix and
            // would never match.
            if (Text == newLoginURL)
                return;

            Href = newLoginURL + CyneTraStrings.NoCacheRandomString();
            Text = newLoginURL;
            Refresh();
        }

        public override void IndexB(OzHttpRequestParams requestParams)
        {
            //Refresh IP in statistics too
            IpDisplayRefresh();
            //Open in same window if request came from the browser,
            if (requestParams.Session.IsOurEmbeddedBrowser())
            {
                // The embedded browser opens the link in the same page, and any other browser
                // opens it in a new one.
                Target = OzTargetPage._self;
            }
            else
            {
                //If it's user's Web browser open in new one
                Target = OzTargetPage._blank;
            }
            base.IndexB(requestParams);
        }

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            // The flag is checked again inside the lock because another thread may have disposed
            // the control between the first check and taking the lock.
            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                // Without this unsubscription, the network singleton would keep calling refresh on
                // a disposed control.
                OzNetworkInfo.Instance.OnNetworkAddressChanged -= OzNetworkInfo_OnNetworkAddressChanged;

                base.Dispose();
            }
        }
    }
}
