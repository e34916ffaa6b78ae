using Ozeki.GUI.Elements;

namespace Ozeki
{
    /// <summary>
    /// Desktop hyperlink icon for Desktop.
    /// Tasbar and Top bar updated to call Open Desktop link 
    /// </summary>
    public class OzGPC_DesktopShowHide : OzGPC_Hyperlink
    {
        /// <summary>
        /// Constructor of OzGPC_DesktopShowHide
        /// </summary>
        public OzGPC_DesktopShowHide() : base("/?a=Desktop" + CyneTraStrings.NoCacheRandomString())
        {
            // The right border separates the desktop link from the clock.
            CSS.Border.BorderRight = "1px solid #b3b3b3";
            CSS.Box.PaddingRight = "5px";
            CSSUpdate();
            // The link target gets a random suffix when the object is built, so each new link
            // avoids a cached Desktop page.
            Content = new OzGPC_Image("Desktop_top_menu.svg");
            Content.CSS.Box.Width = "28px";
            Content.CSS.Box.Height = "28px";
            Content.CSSUpdate();
        }

    }
}
