/*
 * Builds the PBX app toolbar with Home, Events, Advanced and About buttons split by separators.
 * Every button links to the same path, a slash followed by the app's name, and opens with the
 * _blank target.
 */
using Ozeki;

namespace Ozeki
{
	public class OzGPC_Toolbar_Pbx : OzGPC_Toolbar
	{
		public OzGPC_Toolbar_Pbx(OzApp app) : this(app, null)
		{

		}

		/// <summary>
		/// Instantiates a new instance of OzGPC_Toolbar_Pbx class.
		/// </summary>
		public OzGPC_Toolbar_Pbx(OzApp app, OzGPC rightContent = null) : base(rightContent, "OZEKI_App_image.svg", true)
		{
			string defRef = "/" + app.AppName;
			AddIcon("Home", new OzGPC_ToolbarButton("Home.svg", "Home"), false, false, defRef, OzTargetPage._blank);
			AddSeparator(true);

			AddIcon("Events", new OzGPC_ToolbarButton("sysevents_top_menu.svg", "Events"), false, false, defRef ,OzTargetPage._blank);
			AddIcon("Advanced", new OzGPC_ToolbarButton("OzGPC_SmartWelcome_Cog.svg", "Advanced"), false, false, defRef, OzTargetPage._blank);
			AddSeparator(true);

			AddIcon("About", new OzGPC_ToolbarButton("Info.svg", "About"), false,false, defRef, OzTargetPage._blank);
		}
	}
}
