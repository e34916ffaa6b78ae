/*
 * Two outside-line views over the connection manager. Page_OutsideLines is an item manager view
 * limited to OzC_OutsideLine objects; it adds a button that opens the InstallOutsideLines page.
 * Page_Pbx_OutsideLines is a grid with form that lists both outside lines and SMS clients. Its
 * create form uses a type selector that adds the SMS client type to the outside line types.
 */
namespace Ozeki
{
    public class Page_OutsideLines : OzGPC_Container
	{
		public Page_OutsideLines()
		{
			CSS.Box.Width = "100%";
			CSS.Box.Display = BoxDisplay.Grid;
			CSSUpdate();

			init();
		}

		private void init()
		{
			OzEntityDescription entityDescription = OzEntityDescription.Get<OzC_OutsideLine>();

			OzConnectionManager itemManager = OzConnectionManager.Instance;

			OzGPC_ItemManagerView<OzC> extensionView = new OzGPC_ItemManagerView<OzC>(itemManager, x => x is OzC_OutsideLine, typeof(OzGPC_EntityTypeSelector_OutsideLines),
				entityDescription);

			OzGPC_Button installExtensionButton = new OzGPC_Button(@"Install new outside line");
			installExtensionButton.JS.OnClick += openInstallExtensionsPage_OnClick;
			installExtensionButton.Class = "OzBlueControlButton OzControlButton";
			extensionView.Grid.ActionsButtons.Add(installExtensionButton);

			Content = extensionView;
		}

		private void openInstallExtensionsPage_OnClick(object sender, OzAjaxUpdateArgs e)
		{
			// The target must match OzAppPbx.PageName_InstallOutsideLines. Because the link is a
			// relative query, the browser keeps the current app path.
			e.Response.NavigateTo("?a=InstallOutsideLines");
		}
	}

    [OzA_NiceTypeName("Outside lines")]
    [OzA_Icon("RecordingJobs_v2_TypeIcon.svg")]
    [OzA_Description("Start installing extensions")]
    public class Page_Pbx_OutsideLines : OzGPC_List
	{
		public Page_Pbx_OutsideLines()
		{
			CSS.Box.Width = "100%";
			CSS.Box.Display = BoxDisplay.Grid;
			CSSUpdate();

			OzEntityDescription entityDescription = OzEntityDescription<OzC>.Get;
			// The predicate admits outside lines and SMS clients, matching the types offered by
			// the form's type selector set next.
			OzGPC_GWF<OzC> linesAdmin = OzConnectionManager.Instance.Admin(entityDescription, OzAdminType.GridWithForm, c => (c is OzC_OutsideLine) || (c is OzC_SMSClient)) as OzGPC_GWF<OzC>;
			linesAdmin.Form.TypeSelectorType = typeof(OzTypeSelector_OutsideLinesAndSMSClients);
			linesAdmin.Grid.Display.SetTitleLabel("Outside lines");
			linesAdmin.AddButton.Label = "Create new Outside line";

			Add(linesAdmin);

		}
	}

	internal class OzTypeSelector_OutsideLinesAndSMSClients: OzGPC_EntityTypeSelector_OutsideLines
	{
		/// <summary>
		/// The base outside line types are registered first, then the SMS client type is appended.
		/// </summary>
		protected override void RegisterChildTypes()
		{
			base.RegisterChildTypes();
			RegisterChildEntityType(typeof(OzC_SMSClient));
		}
	}
}
