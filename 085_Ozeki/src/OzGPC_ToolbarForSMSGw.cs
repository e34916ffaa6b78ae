/*
 * Fills the gateway toolbar with icons in groups split by separators: home, message actions, and
 * setup pages for connections, apps, routes and advanced settings.
 */
using Ozeki.Base;

namespace Ozeki
{
    public class OzGPC_ToolbarForSMSGw : OzGPC_Toolbar
    {
        public OzGPC_ToolbarForSMSGw(OzApp app, OzGPC rightContent = null) : base(rightContent, "Default_image.png", true)
        {
            // Every icon follows the same URL, a slash plus the app name, so an app named Gw gives
            // /Gw, and opens in the current page.
            string appurl = "/" + app.AppName;
            AddIcon("Home", new OzGPC_ToolbarButton("Home.svg", "Home", "Gateway Home"), followURL: appurl, target: OzTargetPage._self);
            AddSeparator();
            // The New and Messages icons below share the key connection_details.
            AddIcon("connection_details", new OzGPC_ToolbarButton("mobile.svg", "New", "Create new message"), followURL: appurl, target: OzTargetPage._self);
            AddIcon("connection_details", new OzGPC_ToolbarButton("Folder_top_menu.svg", "Messages", "View the message folders and event logs"), followURL: appurl, target: OzTargetPage._self);
            AddSeparator();
            // If app is not an OzAppGw, or its icon method returns null, the radio tower image is
            // used instead.
            AddIcon("Driver install", new OzGPC_ToolbarButton((app as OzAppGw)?.Icon_Toolbar_Connections() ?? "RadioTower_top_menu.svg", "Connect", "Setup your connections"), followURL: appurl, target: OzTargetPage._self);
            AddIcon("User install", new OzGPC_ToolbarButton("databases_top_menu.svg", "Apps", "Setup your users and applications"), followURL: appurl, target: OzTargetPage._self);
            AddIcon("Routing", new OzGPC_ToolbarButton("RouteLeftToRight_top_menu.svg", "Routes", "Setup your message routes"), followURL: appurl, target: OzTargetPage._self);
            AddSeparator();
            AddIcon("Services", new OzGPC_ToolbarButton("OzGPC_SmartWelcome_Cog.svg", "Advanced", "Advanced"), followURL: appurl, target: OzTargetPage._self);
        }
    }
}
