namespace Ozeki
{
    using System;

    /// <summary>
    /// A listing of all available device driver modules with an option to install a new one by clicking on them.
    /// </summary>
    public class OzGPC_ConnectionInstallList : OzGPC_BlueInstallList
    {
        /// <summary>
        /// Each link starts the solo driver install for this type, with a random suffix so the
        /// browser never serves a cached page.
        /// </summary>
        protected override OzGPC CreateInstallItem(Type type)
        {
            // 2.0_?a=InstallSoloDriver&typetoinstall=OzDsDriver_EPSON&rndr=12959364

            string url =
                "?a=InstallSoloDriver&typetoinstall="
                + CyneTraStrings.UrlEncode(type.Name)
                + CyneTraStrings.NoCacheRandomString();

            return new OzGPC_BlueInstallItem(type, url);
        }
    }
}
