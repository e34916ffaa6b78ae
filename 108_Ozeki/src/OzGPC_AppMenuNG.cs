/*
 * Extends the app menu so that a request with an Uninstall parameter removes the connection with
 * that key from the connection manager before the base menu renders.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_AppMenuNG : OzGPC_AppMenu
    {
        public OzGPC_AppMenuNG(OzGSN appMenu) : base(appMenu)
        {
        }

        public override void IndexB(OzHttpRequestParams requestParams)
        {
            UninstallConnection(requestParams);
            base.IndexB(requestParams);
        }

        private void UninstallConnection(OzHttpRequestParams requestParams)
        {
            if (!requestParams.RequestParamList.TryGetValue("Uninstall", out string sguid))
            {
                return;
            }
            // An unknown key gives null, and the request then continues with nothing removed.
            OzC connection = OzConnectionManager.Instance[sguid];
            if (connection == null)
            {
                return;
            }
            OzConnectionManager.Instance.Remove(connection);
        }
    }
}
