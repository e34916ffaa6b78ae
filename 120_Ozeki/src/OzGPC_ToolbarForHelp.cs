/*
 * Builds the help section's top toolbar: an About button, then Password, Remote and Connect
 * buttons, with separators and an exit button. Items are added in the order they appear.
 */
namespace Ozeki
{
    public class OzGPC_ToolbarForHelp : OzGPC_Toolbar
    {
        public OzGPC_ToolbarForHelp(OzApp app, OzGPC rightContent = null)
            : base(rightContent, "Default_image.png")
        {
            string hp = "/" + app.AppName;

            // Each URL gets CyneTraStrings.NoCacheRandomString() appended. About and Remote both
            // open the About page and differ only in About_NavigationPanel_SelectedPanel, 0 versus
            // 1.
            AddIcon("/?a=About&About_NavigationPanel_SelectedPanel=0" + CyneTraStrings.NoCacheRandomString(), new OzGPC_ToolbarButton("OzekiLogo_top_menu.svg", "About"), false, false, hp, OzTargetPage._top);
            AddSeparator();
            AddIcon("/?a=Password" + CyneTraStrings.NoCacheRandomString(), new OzGPC_ToolbarButton("passw_change_top_menu.svg", "Password"), false, false, hp, OzTargetPage._top);
            AddIcon("/?a=About&About_NavigationPanel_SelectedPanel=1" + CyneTraStrings.NoCacheRandomString(), new OzGPC_ToolbarButton("OzGPC_RemoteAccessPage_icon.svg", "Remote"), false, false, hp, OzTargetPage._top);
            AddIcon(OzAppHelp.Instance.PageName_Help_Connections, new OzGPC_ToolbarButton("OzConnectionManager_icon.svg", "Connect"), false, false, hp, OzTargetPage._top);
            AddSeparator();
            AddExitButton();

        }
    }
}
