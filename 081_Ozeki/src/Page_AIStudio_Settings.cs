/*
 * Settings page that manages OzConfigManagerAI's configuration items as a grid with a form. Its
 * attributes give the display name, icon and description.
 */
using Ozeki;

namespace Ozeki
{
	[OzA_NiceTypeName("Settings")]
	[OzA_Icon(Icon)]
	[OzA_Description("Configure the setting of your AI inference system.")]

	public class Page_AIStudio_Settings : OzGPC_ItemManager<OzConf>
	{
		public const string Icon = "OzGPC_SmartWelcome_Cog.svg";

		public Page_AIStudio_Settings()
			: base(null) { }
		
		protected override void Init()
		{
			AdminType = OzAdminType.GridWithForm;
			ItemManager = OzConfigManagerAI.Instance;
		}
	}
}
