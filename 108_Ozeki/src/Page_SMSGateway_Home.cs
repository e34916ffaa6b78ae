/*
 * Builds the SMS gateway home page from four panels: installed connections on the left,
 * applications on the right, and inbound and outbound route grids stacked in the centre. Both
 * route boxes come from CreateRoutes, which takes a rule filter, a navigation page name, a header
 * title and an arrow image. It returns a compact grid whose title row shows the label followed by
 * tower, arrow and user icons. Links are prefixed with the URL-encoded application name.
 */
using System;
using System.Linq.Expressions;

namespace Ozeki
{
    public class Page_SMSGateway_Home : Page4Panels
    {
        private OzGPC createInboundRouteBox(string prefix)
        {
            return CreateRoutes(prefix, x => Page_NG_RoutingAll.FilterInbound(x), OzAppSMSGw.Instance.PageName_SMSGateway_NavPanelInboundRouting, "Incoming", "fronticonyiljobb.svg");
        }

        private OzGPC createOutboundRouteBox(string prefix)
        {
            return CreateRoutes(prefix, x => Page_NG_RoutingAll.FilterOutbound(x), OzAppSMSGw.Instance.PageName_SMSGateway_NavPanelOutboundRouting, "Outgoing", "fronticonyilbal.svg");
        }

        private OzGPC CreateRoutes(string prefix, Expression<Func<OzRoutingRule, bool>> expression, string link, string headerTitle, string headerImg)
        {
            // The edit icon links to the full routing page in the same window; for example, app
            // name "Gw" and link "Routes" give "/Gw/?a=Routes".
            OzGPC_Hyperlink refreshLink = new OzGPC_Hyperlink(prefix + "?a=" + link, new OzGPC_Image(FenreRaSMSGw_Resources.EditGif), OzTargetPage._self);
            refreshLink.CSS.Box.MarginRight = "3px";
            refreshLink.CSS.Box.MarginTop = "-8px";
            refreshLink.CSSUpdate();
            OzGPC_Routes_NiceGrid grid = new OzGPC_Routes_NiceGrid(expression, link, OzAdminType.GridWithForm);
            grid.PageGrid.Orientation = OzListItemType.Vertical;
            grid.PageGrid.Grid.ActionsButtons.Add(refreshLink);
            grid.PageGrid.Grid.Display.Title = CreateRoutesHeader(headerTitle, headerImg);
            // Unsetting the header min-height, hiding the order column and footer, and removing
            // the search and refresh controls keep the grid compact for its centre panel.
            grid.PageGrid.Grid.Model.HeaderStyle = "min-height:unset";
            grid.PageGrid.Grid.Display.OrderColumnVisible = false;
            grid.PageGrid.Grid.Model.IsFooterHidden = true;
            grid.PageGrid.Grid.DisposeSearchAndRefresh();
            return grid;
        }

        private OzGPC CreateRoutesHeader(string title, string arrowImg)
        {
            OzGPC_List header = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "5px"
            };
            header.CSS.Box.Flex = "1";
            header.CSS.Box.AlignItems = BoxAlignItems.Center;
            header.CSSUpdate();
            OzGPC_Label t = new OzGPC_Label(title);
            t.AddClass("dobozcaption BlueCaptionWithIcon");
            t.CSS.Box.MarginTop = "0";
            t.CSS.Box.MarginLeft = "10px";
            t.CSSUpdate();
            header.Add(t);

            OzGPC_Image gateway = new OzGPC_Image(FenreRaSMSGw_Resources.FrontIcoTower);
            OzGPC_Image routingArrow = new OzGPC_Image(arrowImg);
            OzGPC_Image operatorUser = new OzGPC_Image(FenreRaSMSGw_Resources.FrontIcoUser);
            // Icons are added as tower, arrow, user, so the arrow file the caller passes (right
            // arrow for incoming, left for outgoing) shows the direction.
            header.AddItems(new OzGPC[] { gateway, routingArrow, operatorUser });
            return header;
        }

        protected override OzGPC getLeftPanel()
        {
            return new OzGPC_ServiceProviderList();
        }

        protected override OzGPC getRightPanel()
        {
            return new OzGPC_ApplicationList();
        }

        protected override OzGPC getCenterTopPanel()
        {
            // The same prefix form is built for both centre panels, so both route boxes link under
            // the application's path.
            string prefix = "/" + OzHttpUtility.UrlEncode(OzAppSMSGw.Instance.AppName) + "/";
            return createInboundRouteBox(prefix);
        }

        protected override OzGPC getCenterBottomPanel()
        {
            string prefix = "/" + OzHttpUtility.UrlEncode(OzAppSMSGw.Instance.AppName) + "/";
            return createOutboundRouteBox(prefix);
        }
    }
}
