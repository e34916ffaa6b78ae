namespace Ozeki
{
    public class OzGPC_Toolbar_AppControlPanel : OzGPC_Toolbar
    {

        public OzGPC_Toolbar_AppControlPanel(OzApp app, OzGPC rightContent = null) : base(rightContent, "OZEKI_App_image.svg", true)
        {
            // Every button targets the app's root path, so each one opens a page inside the
            // control panel sitemap.
            string settingsString = @"/" + app.AppName;
            // The Home button opens the Connections panel directly, which is also what the home
            // page selects when no panel is given.
            AddIcon("Home&Settings_NavigationPanel_SelectedPanel=Connections", new OzGPC_ToolbarButton(iconName: "Home.svg", text: "Home", ToolTip: "Control panel settings"), enableWhenSelected: false, isToggle: false, targetPage: settingsString, clickAction: OzTargetPage.Background);
            this.AddSeparator(false);
            AddIcon("Users", new OzGPC_ToolbarButton(iconName: "User_top_menu.svg", text: "Users", ToolTip: "Setup users and groups"), enableWhenSelected: false, isToggle: false, targetPage: settingsString, clickAction: OzTargetPage.Background);
            // Events, Settings and Help act as toggles; Home and Users do not.
            AddIcon("Events", new OzGPC_ToolbarButton(iconName: "sysevents_top_menu.svg", text: "Events", ToolTip: "You may take a look at the event log"), enableWhenSelected: false, isToggle: true, targetPage: settingsString, clickAction: OzTargetPage.Background);
            AddSeparator(false);
            AddIcon("Settings", new OzGPC_ToolbarButton(iconName: "OzGPC_SmartWelcome_Cog.svg", text: "Settings", ToolTip: "Configure your system"), enableWhenSelected: false, isToggle: true, targetPage: settingsString, clickAction: OzTargetPage.Background);
            AddSeparator(false);
            AddIcon("Help", new OzGPC_ToolbarButton(iconName: "Info.svg", text: "Help", ToolTip: "View help"), enableWhenSelected: false, isToggle: true, targetPage: settingsString, clickAction: OzTargetPage.Background);
        }
    }
}
