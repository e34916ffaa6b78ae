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

        protected override void InitContent()
        {
            base.InitContent();
            var close = new OzGPC_Hyperlink("/?a=Desktop" + CyneTraStrings.NoCacheRandomString(), new OzGPC_Image("OzTaskButtonClose.svg"), OzTargetPage._self);
            close.AddClass("TitleBarClose");
            Add(close);
        }
    }
}
