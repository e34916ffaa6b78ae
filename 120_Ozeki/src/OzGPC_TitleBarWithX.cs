namespace Ozeki
{
    /// <summary>
    /// The title bar of an application with an X on the right that closes the application and
    /// goes back to the desktop.
    /// </summary>
    public class OzGPC_TitleBarWithX : OzGPC_TitleBar
    {
        public OzGPC_TitleBarWithX(OzApp app) : base(app)
        {
        }

        /// <summary>
        /// The application's desktop shortcut: its icon and name for the title.
        /// </summary>
        protected OzDesktopShortcut Shortcut;

        protected override void InitContent()
        {
            base.InitContent();
            CreateCloseX();
        }

        /// <summary>
        /// The left part: the home link and the title label; the parts below add to it.
        /// </summary>
        protected void CreateLeftContainer()
        {
            Add(createLeftContent());
        }

        protected void CreateAppIcon()
        {
            if (Shortcut == null) return;
            var icon = Shortcut.Icon;
            icon.AddClass("TitleBarWithX_Icon");
            LeftContent.Add(icon);
        }

        protected void CreateAppName()
        {
            var name = new OzGPC_Label(Shortcut?.Name ?? App?.AppName);
            name.AddClass("TitleBarWithX_Label");
            LeftContent.Add(name);
        }

        /// <summary>
        /// The address of this computer in its network (its first IPv4 address that is not the
        /// loopback).
        /// </summary>
        protected void CreateIPLabel()
        {
            string ip = null;
            try
            {
                ip = System.Linq.Enumerable.FirstOrDefault(System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName()),
                    a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && !System.Net.IPAddress.IsLoopback(a))?.ToString();
            }
            catch (System.Net.Sockets.SocketException)
            {
            }
            var label = new OzGPC_Label(ip ?? "");
            label.AddClass("TitleBarWithX_Label");
            LeftContent.Add(label);
        }

        /// <summary>
        /// The title bars of this program show no licence details; nothing is added.
        /// </summary>
        protected void CreateLicenseInfo()
        {
        }

        protected void CreateUserLabel()
        {
            Add(CreateUsernameLabel());
        }

        /// <summary>
        /// Back to the desktop, the application keeps running.
        /// </summary>
        protected void CreateMinimizeIcon()
        {
            var minimize = new OzGPC_Hyperlink("/?a=Desktop" + CyneTraStrings.NoCacheRandomString(), new OzGPC_Image("OzTaskButtonMinimize.svg"), OzTargetPage._self);
            minimize.AddClass("TitleBarMinimize");
            Add(minimize);
        }

        protected void CreateFullScreenIcon()
        {
            var fullScreen = new OzGPC_Image("OzTaskButtonFullScreen.svg");
            fullScreen.AddClass("TitleBarFullScreen");
            fullScreen.JS.Script.InitScript(OzScriptType.OnClick, "if (document.fullscreenElement) document.exitFullscreen(); else document.documentElement.requestFullscreen();");
            Add(fullScreen);
        }

        protected void CreateCloseX()
        {
            var close = new OzGPC_Hyperlink("/?a=Desktop" + CyneTraStrings.NoCacheRandomString(), new OzGPC_Image("OzTaskButtonClose.svg"), OzTargetPage._self);
            close.AddClass("TitleBarClose");
            Add(close);
        }
    }
}
