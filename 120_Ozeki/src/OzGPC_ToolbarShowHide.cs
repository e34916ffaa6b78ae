namespace Ozeki
{
    /// <summary>
    /// A button that shows or hides the toolbar of the page.
    /// </summary>
    public class OzGPC_ToolbarShowHide : OzGPC_Container
    {
        public OzGPC_Image ToggleButton { get; private set; }

        public OzGPC_ToolbarShowHide()
        {
            AddClass("ToolbarShowHide");
            ToggleButton = new OzGPC_Image("Menu_toggle.svg");
            ToggleButton.JS.Script.InitScript(OzScriptType.OnClick, "$('#Toolbar').toggle();");
            Content = ToggleButton;
        }
    }
}
