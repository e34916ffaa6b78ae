/*
 * Shows the blacklist entries as a single admin child inside a list page.
 */
namespace Ozeki
{
	/// <summary>
	/// Admin grid for blacklist entries, editable through OzAdminType.GridWithForm.
	/// </summary>
	[OzA_NiceTypeName("IP Blacklist")]
	[OzA_Icon("oz-list-icon.svg")]
	[OzA_Description("Setup a blacklist of phone numbers who cannot call your system.")]
	public class Page_Blacklist : OzGPC_List
	{
		public Page_Blacklist()
		{
            // Full width and grid display let the admin control stretch across the whole page.
            CSS.Box.Width = "100%";
            CSS.Box.Display = BoxDisplay.Grid;
            CSSUpdate();


            OzGPC content = Ozeki.PBX.OzBlacklistEntryManager.Instance.Admin(OzAdminType.GridWithForm);
			Add(content);
		}
	}

}
