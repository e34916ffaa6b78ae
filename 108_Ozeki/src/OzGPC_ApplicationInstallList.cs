namespace Ozeki
{
    using System;

    /// <summary>
    /// A listing of all available application modules with an option to install a new one by clicking on them.
    /// </summary>
    public class OzGPC_ApplicationInstallList : OzGPC_BlueInstallList
    {
        /// <summary>
        /// Each link starts the solo user install for this type, with a random suffix so the
        /// browser never serves a cached page.
        /// </summary>
        protected override OzGPC CreateInstallItem(Type type)
        {
            // 2.0_?a=InstallSoloUser&typetoinstall=OzApp_PluginDemo&rndr=16310102

            string url =
                "?a=InstallSoloUser&typetoinstall="
                + CyneTraStrings.UrlEncode(type.Name)
                + CyneTraStrings.NoCacheRandomString();

            return new OzGPC_BlueInstallItem(type, url);
        }


    }
}
