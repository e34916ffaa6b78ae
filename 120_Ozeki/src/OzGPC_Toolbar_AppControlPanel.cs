/*
 * Builds the Control Panel toolbar with Home, Users, Events, Settings and Help buttons, grouped by
 * separators. Each button targets the page "/" plus the app name, opens it in the same window and
 * selects a node by its key.
 */
namespace Ozeki
{
    public class OzGPC_Toolbar_AppControlPanel : OzGPC_Toolbar
    {

        public OzGPC_Toolbar_AppControlPanel(OzApp app, OzGPC rightContent = null) : base(rightContent, "OZEKI_App_image.svg", true)
        {
            string settingsString = @"/" + app.AppName;
            // The Home key matches the menu's Connections entry, so Home opens the settings panel
            // with Connections selected.
            AddIcon("Home&Settings_NavigationPanel_SelectedPanel=Connections", new OzGPC_ToolbarButton(imgPath: "Home.svg", caption: "Home", hint: "Control panel settings"), enableWhenSelected: false, isToggle: false, targetPage: settingsString, clickAction: OzTargetPage._self);
            this.AddSeparator(false);
            AddIcon("Users", new OzGPC_ToolbarButton(imgPath: "User_top_menu.svg", caption: "Users", hint: "Setup users and groups"), enableWhenSelected: false, isToggle: false, targetPage: settingsString, clickAction: OzTargetPage._self);
            // Events, Settings and Help are toggle buttons; Home and Users are not.
            AddIcon("Events", new OzGPC_ToolbarButton(imgPath: "sysevents_top_menu.svg", caption: "Events", hint: "You may take a look at the event log"), enableWhenSelected: false, isToggle: true, targetPage: settingsString, clickAction: OzTargetPage._self);
            AddSeparator(false);
            AddIcon("Settings", new OzGPC_ToolbarButton(imgPath: "OzGPC_SmartWelcome_Cog.svg", caption: "Settings", hint: "Configure your system"), enableWhenSelected: false, isToggle: true, targetPage: settingsString, clickAction: OzTargetPage._self);
            AddSeparator(false);
            AddIcon("Help", new OzGPC_ToolbarButton(imgPath: "Info.svg", caption: "Help", hint: "View help"), enableWhenSelected: false, isToggle: true, targetPage: settingsString, clickAction: OzTargetPage._self);
        }
    }
}
