/*
 * Builds each install item with an action link that asks to install the given driver type.
 */
using Ozeki.Network;

namespace Ozeki
{
    /// <summary>
    /// Connection install list web resource.
    /// </summary>
    public class OzGPC_ConnectionInstallList : OzGPC_BlueInstallList
    {
        protected override OzGPC CreateInstallItem(System.Type type)
        {
            // The type name is URL-encoded so it stays a single query value.
            string action = "?a=InstallSoloDriver&typetoinstall=" + CyneTraStrings.UrlEncode(type.Name) + CyneTraStrings.NoCacheRandomString();
            return new OzGPC_BlueInstallItem(type, action);
        }
    }
}
