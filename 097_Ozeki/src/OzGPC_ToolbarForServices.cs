/*
 * Builds the services toolbar as three groups split by separators: Home, then Auth and Users, then
 * About.
 */
namespace Ozeki
{
	public class OzGPC_ToolbarForServices : OzGPC_Toolbar
	{
		public OzGPC_ToolbarForServices()
		{
			// Each button links under this prefix, e.g. "/Services" for AppName "Services", and
			// each page name must match one registered in CreatePages.
			string LinkPrefix = "/" + OzAppServices.Instance.AppName;
            AddIcon(OzAppServices.PageName_Services_Home, new OzGPC_ToolbarButton("/Home.svg", "Home"), false, false, LinkPrefix, OzTargetPage._self);
            AddSeparator(false);
            AddIcon(OzAppServices.PageName_Services_Authentication, new OzGPC_ToolbarButton("/TwoUsers_TypeIcon.svg", "Auth"), false, false, LinkPrefix, OzTargetPage._self);            
            AddIcon(OzAppServices.PageName_Services_Users, new OzGPC_ToolbarButton("/User_top_menu.svg", "Users"), false, false, LinkPrefix, OzTargetPage._self);
            AddSeparator(false);
            AddIcon(OzAppServices.PageName_Services_About, new OzGPC_ToolbarButton("/OzekiLogo_top_menu.svg","About"), false, false, LinkPrefix, OzTargetPage._self);
        }
	}
}
