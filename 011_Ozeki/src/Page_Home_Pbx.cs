/*
 * Builds the PBX home page as three side-by-side blue boxes, in order outside lines, dial plan and
 * extensions. Each box gets a caption, a caption-right area, content and a fallback install link.
 * The outside line and extension boxes use the component container, which switches between a grid
 * of installed items and an install list; the dial plan box shows routing rules filtered to PBX
 * extension sources.
 */
using System.Collections.Generic;
using Ozeki;
using Ozeki.PBX;

namespace Ozeki
{
	public class Page_Home_Pbx : OzGPC_Page
	{
		protected override List<OzHtmlHead> HeadElements()
		{
			var result = base.HeadElements();
			result.Add(new OzHtmlHead_CSS("Page_Home_Pbx.css"));
			return result;
		}

		public Page_Home_Pbx()
		{
			Orientation = OzListItemType.Horizontal;
			init();
		}

		private void init()
		{
			var outsideLinesBox = createOutsideLinesBox();
			var dialPlanBox = createDialPlanBox();
			var extensionsBox = createExtensionsBox();

			Add(outsideLinesBox);
			Add(dialPlanBox);
			Add(extensionsBox);
		}

		private OzGPC_Container createContainer(OzGPC content)
		{
			// Grid display and flex 1 let each wrapper grow within its parent alongside its
			// sibling boxes.
			var container = new OzGPC_Container { Content = content };
			container.CSS.Box.Display = BoxDisplay.Grid;
			container.CSS.Box.Flex = "1";
			container.CSSUpdate();

			return container;
		}

		private OzGPC createDialPlanBox()
		{
			// The open-form parameter for a new OzRoutingRule is appended to the Dial plan action,
			// so both the Add link and the fallback link open the new-rule form directly.
			string addNewRuleParam = OzGPC_OpenNewForm.GetOpenLink(nameof(OzRoutingRule));
			var caption = new OzGPC_BlueCaptionWithIcon("Dial plan", "Page_Routing_icon.svg", true);
			var captionRight = createDialPlanCaptionRight(addNewRuleParam);
			var content = createDialPlanContent();
			var link = new OzGPC_Hyperlink("?a=Dial plan"+ addNewRuleParam, "Please install a dial plan rule");

			return new OzGPC_BlueBox(caption, captionRight, content, link);
		}

		private OzGPC createDialPlanCaptionRight(string addNewRuleParam)
		{
			var result = new OzGPC_List { Orientation = OzListItemType.Horizontal };
			var newLink = new OzGPC_Hyperlink("?a=Dial plan" + addNewRuleParam, "Add");
			newLink.AddClass("captionRightLink");
			var link = new OzGPC_Hyperlink("?a=Dial plan", "Edit");
			link.AddClass("captionRightLink");
			result.AddItems(newLink, link);
			return result;
		}

		private OzGPC createDialPlanContent()
		{
			// Keeps only rules whose Source is an IOzPbxExtension or an OzC_AnyPbxExtension;
			// hiding the head, order column, footer, search and refresh leaves a compact grid.
			var result = new Page_Routing_Filtered(x => x.Source is IOzPbxExtension || x.Source is OzC_AnyPbxExtension, OzAdminType.Grid);
			result.Grid.Display.HeadVisibility = OzVisibility.Hidden;
			result.Grid.Display.OrderColumnVisible = false;
			result.Grid.Model.IsFooterHidden = true;
			result.Grid.DisposeSearchAndRefresh();

			return createContainer(result);
		}

		private OzGPC createExtensionsBox()
		{
			var caption = new OzGPC_BlueCaptionWithIcon("Extensions", "ozpbx-extension-type-icon.svg", true);
			var captionRight = createExtensionCaptionRight();
			// The generic argument decides which connections count as installed here: those
			// implementing IOzPbxExtensionWithNumber.
			var content = new OzGPC_PbxComponentContainer<IOzPbxExtensionWithNumber>(new OzGPC_TypeSelector_PbxExtension());
			var link = new OzGPC_Hyperlink("?a=InstallExtensions", "Please install an extension");

			return new OzGPC_BlueBox(caption, captionRight, content, link);
		}

		private OzGPC createExtensionCaptionRight()
		{
			var list = new OzGPC_List();
			var pbxExtensionsLink = new OzGPC_Hyperlink("?a=Extensions", "Extensions");
			pbxExtensionsLink.AddClass("captionRightLink");
			list.Add(pbxExtensionsLink);

			return list;
		}

		private OzGPC createOutsideLinesBox()
		{
			var caption = new OzGPC_BlueCaptionWithIcon("Outside lines", "oz-outside-line-icon.svg", true);
			// An empty OzGPC fills the caption-right slot, so this box shows no header links.
			var captionRight = new OzGPC();
			var content = new OzGPC_PbxComponentContainer<OzC_OutsideLine>(new OzGPC_EntityTypeSelector_OutsideLines());
			var link = new OzGPC_Hyperlink("?a=InstallOutsideLines", "Please install an outside line");

			return new OzGPC_BlueBox(caption, captionRight, content, link);
		}

		private OzGPC createOutsideLinesCaptionRight()
		{
			var list = new OzGPC_List();
			var outsideLinesLink = new OzGPC_Hyperlink("?a=Outside lines", "Outside lines");
			outsideLinesLink.AddClass("captionRightLink");
			list.Add(outsideLinesLink);

			return list;
		}
	}
}
