/*
 * Builds a toolbar whose icons all open the app's home address, with separators grouping them into
 * home, messages, setup and advanced sections.
 */
namespace Ozeki
{
    /**
		* This class is a specific toolbar that can be reused in more pages.
		*/
    public class OzGPC_ToolbarForSMSGw : OzGPC_Toolbar
    {
        /// <summary>
        /// The optional rightContent goes straight to the base toolbar, together with a fixed image
        /// name and true.
        /// </summary>
        public OzGPC_ToolbarForSMSGw( OzApp app, OzGPC rightContent = null ) : base( rightContent, "Default_image.png", true )
        {
            // For an AppName of SMSGw this gives "/SMSGw", which is the link target of every icon
            // below.
            string homeURL = "/" + app.AppName;

            // Each AddIcon call passes false, false, the home URL and BlankBackNoFrame, so icons
            // differ only in key and button.
            AddIcon( "Home", new OzGPC_ToolbarButton( "Home.svg", "Home", "SMS Gateway Home" ), false, false, homeURL, OzTargetPage.BlankBackNoFrame );
            AddSeparator( false );
            AddIcon( "connection_details", new OzGPC_ToolbarButton( "mobile.svg", "New", "Create new message" ), false, false, homeURL, OzTargetPage.BlankBackNoFrame );
            AddIcon( "connection_details", new OzGPC_ToolbarButton( "Folder_top_menu.svg", "Messages", "View the message folders and event logs" ), false, false, homeURL, OzTargetPage.BlankBackNoFrame );
            AddSeparator( false );
            AddIcon( "Driver install", new OzGPC_ToolbarButton( "RadioTower_top_menu.svg", "Connect", "Setup your connections" ), false, false, homeURL, OzTargetPage.BlankBackNoFrame );
            AddIcon( "User install", new OzGPC_ToolbarButton( "databases_top_menu.svg", "Apps", "Setup your users and applications" ), false, false, homeURL, OzTargetPage.BlankBackNoFrame );
            AddIcon( "Routing", new OzGPC_ToolbarButton( "RouteLeftToRight_top_menu.svg", "Routes", "Setup your message routes" ), false, false, homeURL, OzTargetPage.BlankBackNoFrame );
            AddSeparator( false );
            // The last group holds just the Advanced icon, with no separator after it.
            AddIcon( "Services", new OzGPC_ToolbarButton( "OzGPC_SmartWelcome_Cog.svg", "Advanced", "Advanced" ), false, false, homeURL, OzTargetPage.BlankBackNoFrame );

        }
    }
}
