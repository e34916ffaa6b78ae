/*
 * Three-panel gateway page, with service providers on the left, applications on the right and a
 * routing grid in the centre. The side panels are built for the app passed to the constructor. The
 * centre grid is a compact routes view with an edit link, a custom header with an arrow, and its
 * order column, footer, search and refresh removed.
 */
using System.Linq.Expressions;

namespace Ozeki;

public class Page_AI_Gateway : Page3Panels
{
	private OzAppGw _app;

	public Page_AI_Gateway(OzAppGw app)
	{
		_app = app;
		// _app is assigned before base.Init. Because the Init override is empty, the base setup
		// runs only through this explicit call.
		base.Init();
	}

	protected override void Init()
	{

	}

	protected override OzGPC getLeftPanel()
	{
		return new OzGPC_ServiceProviderList(_app);
	}

	protected override OzGPC getRightPanel()
	{
		return new OzGPC_ApplicationList(_app);
	}

	protected override OzGPC getCenterPanel()
	{
		return createRouteBox();
	}

	private OzGPC createModelsBox()
	{
		return new OzGPC_AIGateway_ModelList();
	}

	private OzGPC createRouteBox()
	{
		return CreateRoutes(x => FilterAIRoutes(x), "Routing", "Routes", "fronticonyiljobb.svg");
	}

	/// <summary>
	/// Accepts every rule, so the centre grid lists all routes.
	/// </summary>
	public static bool FilterAIRoutes(OzRoutingRule x)
	{
		return true;
	}

	private OzGPC CreateRoutes(Expression<Func<OzRoutingRule, bool>> expression, string link, string headerTitle, string headerImg)
	{
		// The edit link points to the same page name ("Routing") that the grid itself is given.
		var editLink = new OzGPC_Hyperlink("?a=" + link, new OzGPC_Image("/editplus.svg"), OzTargetPage._self);
		editLink.CSS.Box.MarginRight = "3px";
		editLink.CSS.Box.MarginTop = "-8px";
		editLink.CSSUpdate();

		var routes = new OzGPC_Routes_NiceGrid(expression, link, OzAdminType.Grid);
		routes.PageGrid.Orientation = OzListItemType.Vertical;
		routes.PageGrid.Grid.ActionsButtons.Add(editLink);
		routes.PageGrid.Grid.Display.Title = CreateRoutesHeader(headerTitle, headerImg);
		routes.PageGrid.Grid.Model.HeaderStyle = "min-height:unset";
		routes.PageGrid.Grid.Display.OrderColumnVisible = false;
		routes.PageGrid.Grid.Model.IsFooterHidden = true;
		routes.PageGrid.Grid.DisposeSearchAndRefresh();
		return routes;
	}

	private OzGPC CreateRoutesHeader(string title, string arrowImg)
	{
		var header = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "5px" };
		header.CSS.Box.Flex = "1";
		header.CSS.Box.AlignItems = BoxAlignItems.Center;
		header.CSSUpdate();

		var titleLabel = new OzGPC_Label(title);
		titleLabel.AddClass("dobozcaption BlueCaptionWithIcon");
		titleLabel.CSS.Box.MarginTop = "0";
		titleLabel.CSS.Box.MarginLeft = "10px";
		titleLabel.CSSUpdate();
		header.Add(titleLabel);

		var arrow = new OzGPC_Image("RouteLeftToRight_top_menu.svg");
		arrow.CSS.Box.Width = "30px";
		arrow.CSSUpdate();
		// The arrow image follows the title label in the horizontal header.
		header.AddItems(new OzGPC[] { arrow });

		return header;
	}
}
