/*
 * Makes each install entry for an application type a link to the solo application install page,
 * passing the URL-encoded type name and a no-cache string.
 */
using Ozeki.Common;
using System;
namespace Ozeki
{
    public class OzGPC_ApplicationInstallList : OzGPC_BlueInstallList
    {
        protected override OzGPC CreateInstallItem( Type type )
        {
            var data = "?a=InstallSoloApplication&typetoinstall=" + CyneTraStrings.UrlEncode( type.Name ) + CyneTraStrings.NoCacheRandomString();
            return new OzGPC_BlueInstallItem( type, data );
        }
    }
}
