/*
 * Toolbar for the gateway app whose buttons all point under "/" plus the app name. Separators
 * split them into home, messages, connection and routing setup, and advanced groups.
 */
namespace Ozeki
{
    public class OzGPC_ToolbarForSMSGw : OzGPC_Toolbar
    {

        public OzGPC_ToolbarForSMSGw(OzApp app, OzGPC rightContent = null)
            : base(rightContent)
        {
            // For example, an app named "SMSGw" gives the root "/SMSGw".
            string baseRoot = "/" + app.AppName;
            AddIcon("Home", new OzGPC_ToolbarButton("Home.svg", "Home", "SMS Gateway Home"), false, false, baseRoot);
            AddSeparator(false);
            // The New and Messages buttons share the key "connection_details".
            AddIcon("connection_details", new OzGPC_ToolbarButton("mobile.svg", "New", "Create new message"), false, false, baseRoot);
            AddIcon("connection_details", new OzGPC_ToolbarButton("Folder_top_menu.svg", "Messages", "View the message folders and event logs"), false, false, baseRoot);
            AddSeparator(false);
            AddIcon("Driver install", new OzGPC_ToolbarButton("ModbusLogo_TypeIcon.svg", "Connect", "Setup your connections"), false, false, baseRoot);
            AddIcon("User install", new OzGPC_ToolbarButton("databases_top_menu.svg", "Apps", "Setup your users and applications"), false, false, baseRoot);
            AddIcon("Routing", new OzGPC_ToolbarButton("RouteLeftToRight_top_menu.svg", "Routes", "Setup your message routes"), false, false, baseRoot);
            AddSeparator(false);
            AddIcon("Services", new OzGPC_ToolbarButton("OzGPC_SmartWelcome_Cog.svg", "Advanced", "Advanced"), false, false, baseRoot);
        }
    }
}
