/*
 * Before the menu page is built, removes the connection named by an optional Uninstall request
 * parameter, then hands the request on to the base IndexB.
 */
using Ozeki.Network;

namespace Ozeki
{
    /// <summary>
    /// Application menu that also handles connection uninstall requests.
    /// </summary>
    public class OzGPC_AppMenuNG : OzGPC_AppMenu
    {
        public OzGPC_AppMenuNG(OzGSN appMenu) : base(appMenu)
        {
        }

        public override void IndexB(OzHttpRequestParams requestParams)
        {
            // Removal runs before the base call, so whatever the base builds comes after the
            // connection is gone.
            UninstallConnection(requestParams);

            base.IndexB(requestParams);
        }

        private void UninstallConnection(OzHttpRequestParams requestParams)
        {
            // A missing parameter or an unknown connection name is ignored, and the page still
            // renders.
            if (!requestParams.RequestParamList.TryGetValue("Uninstall", out string uninstallString))
                return;

            OzC c = OzConnectionManager.Instance[uninstallString];
            if (c == null)
                return;

            OzConnectionManager.Instance.Remove(c);
        }
    }
}
