/*
 * Extensions page. It is a grid with form over the connection manager, described as a PBX
 * extension.
 */
using Ozeki.PBX;

namespace Ozeki
{
	[OzA_NiceTypeName("Phones")]
	[OzA_Icon("RecordingJobs_v2_TypeIcon.svg")]
	[OzA_Description("Start installing extensions")]
	public class Page_Pbx_Extensions : OzGPC_List
	{
		public Page_Pbx_Extensions()
		{
			CSS.Box.Width = "100%";
			CSS.Box.Display = BoxDisplay.Grid;
			CSSUpdate();

			OzEntityDescription entityDescription = OzEntityDescription<OzC_PbxExtension>.Get;
			OzGPC_GWF<OzC> extensionsAdmin = new OzGPC_GWF<OzC>(OzConnectionManager.Instance, entityDescription, OzListItemType.Horizontal);
			// Clearing first leaves the grid with exactly one filter, so only connections
			// implementing IOzPbxExtensionWithNumber appear.
			extensionsAdmin.Grid.Filter.Clear();
			extensionsAdmin.Grid.Filter.Add(x => x is IOzPbxExtensionWithNumber);

            Add(extensionsAdmin);
		}
	}
}
