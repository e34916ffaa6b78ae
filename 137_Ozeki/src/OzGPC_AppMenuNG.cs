/*
 * App menu that, before drawing itself, removes the connection whose ID is given in the
 * "Uninstall" request parameter.
 */
using System.Collections.Generic;


namespace Ozeki
{
    public class OzGPC_AppMenuNG:OzGPC_AppMenu
    {
        public OzGPC_AppMenuNG(OzGSN appMenu) : base(appMenu) { }

        public override void IndexB(OzHttpRequestParams requestParams)
        {
            // Removal happens before base.IndexB, so the menu drawn for this request no longer
            // lists the removed connection.
            UninstallConnection(requestParams);
            base.IndexB(requestParams);
        }

        private void UninstallConnection(OzHttpRequestParams requestParams)
        {
            string connectionIdToRemove;
            // Without the parameter, or with an ID that maps to no connection, nothing is removed.
            if (!requestParams.RequestParamList.TryGetValue("Uninstall", out connectionIdToRemove))
            {
                return;
            }
            OzC itemToRemove = OzConnectionManager.Instance[connectionIdToRemove];
            if (itemToRemove == null)
            {
                return;
            }
            OzConnectionManager.Instance.Remove(itemToRemove);
        }

    }

}
