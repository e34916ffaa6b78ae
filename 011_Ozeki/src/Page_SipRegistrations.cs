/*
 * Shows the SIP registration container's grid admin view, with no form, as the only child of a
 * full-width list page.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("Sip registrations")]
    [OzA_Icon("oz-list-icon.svg")]
    [OzA_Description("View the active SIP registrations in the PBX. Network information, dates, phone models.")]
    public class Page_SipRegistrations : OzGPC_List
	{
		public Page_SipRegistrations()
		{
            CSS.Box.Width = "100%";
            CSS.Box.Display = BoxDisplay.Grid;
            CSSUpdate();


            OzGPC content = Ozeki.PBX.OzSIPExtensionRegisterContainer.Instance.Admin(OzAdminType.Grid);
			Add(content);
		}
	}

}
