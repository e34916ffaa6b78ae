/*
 * Lays out a three-column home panel. Installed connections go on the left, installed users and
 * applications on the right, and two stacked routing grids in the middle, incoming on top and
 * outgoing below. Each column is a flex container with flex 1, so the three share the free width.
 * Each routing grid is filtered with the inbound or outbound filter. It gets an edit link to the
 * matching routing page under the application's URL prefix, and a header of caption text followed
 * by gateway, arrow and user icons.
 */
using Ozeki.Libs.NiceGrid;
using Ozeki.Libs.NVelocity;
using Ozeki.Libs.Win;
using Ozeki.Common;
using System;

namespace Ozeki
{
    public class Page_Home4Panel : NG_Layout
    {
        public Page_Home4Panel()
        {
            // Hidden overflow clips any content that would spill past the panel instead of showing
            // scrollbars.
            CSS.Box.Overflow = BoxOverflow.Hidden;
            CSSUpdate();
            
            AddItems(createLeft(),createCenter(),createRight());
        }

        private OzGPC createLeft()
        {
            OzGPC_Container c = new OzGPC_Container
            {
                Content = new OzGPC_ServiceProviderList(),
                CSS = {Box = {Display = BoxDisplay.Flex, Flex = "1"}}
            };
            c.CSSUpdate();
            return c;
        }

        private OzGPC createRight()
        {
            OzGPC_Container c = new OzGPC_Container
            {
                Content = new OzGPC_ApplicationList(),
                CSS = {Box = {Display = BoxDisplay.Flex,Flex = "1"}}
            };
            c.CSSUpdate();
            return c;
        }

        /// <summary>
        /// Gives a center box a light blue background and full width; only the center boxes use it,
        /// while the side columns build their own containers.
        /// </summary>
        private OzGPC_Container GetContainer(OzGPC content)
        {
            OzGPC_Container c = new OzGPC_Container
            {
                Content = content,
                CSS = { Background = { Background = "#cad5fe" }, Box = {Width = "100%", Display = BoxDisplay.Flex, Flex = "1"} }
            };
            c.CSSUpdate();
            return c;
        }
        
        private OzGPC createCenter()
        {
            // The prefix is the URL-encoded application name between slashes, so an app named Gw
            // gives /Gw/ and edit links of the form /Gw/?a=<routing page>.
            string prefix = "/" + OzHttpUtility.UrlEncode(OzAppModbusGw.Instance.AppName) + "/";
            var inBoundTop = createInboundRouteBox(prefix);
            var outBoundBottom = createOutboundRouteBox(prefix);
            return createCenterContainer(inBoundTop,outBoundBottom);
        }

        private OzGPC createCenterContainer(OzGPC top,OzGPC bottom)
        {
            OzGPC_Container c = new OzGPC_Container()
            {
                Content = createCenterContent(top,bottom),
                CSS = {Box = { Display = BoxDisplay.Flex,Flex = "1" }}
            };
            c.CSSUpdate();
            return c;
        }

        private OzGPC createCenterContent(OzGPC centerTopContent,OzGPC centerBottomContent)
        {
            var top = GetContainer(centerTopContent);
            var bottom = GetContainer(centerBottomContent);
            // A vertical list with zero item distance stacks the inbound box directly above the
            // outbound one.
            var images_arrange = new OzGPC_List(){Orientation = OzListItemType.Vertical, ItemDistance = "0"};
            images_arrange.AddItems(top,bottom);
            
            return images_arrange;
        }
        
        private OzGPC createInboundRouteBox(string prefix)
        {
            return CreateRoutes(prefix, 
                x=> Page_NG_RoutingAll.FilterInbound(x), 
                OzAppModbusGw.Instance.PageName_Gateway_NavPanelInboundRouting,
                "Incoming",
                "fronticonyiljobb.svg");
        }

        private OzGPC createOutboundRouteBox(string prefix)
        {
            return CreateRoutes(prefix, 
                x=> Page_NG_RoutingAll.FilterOutbound(x) , 
                OzAppModbusGw.Instance.PageName_Gateway_NavPanelOutboundRouting,
                "Outgoing",
                "fronticonyilbal.svg");
        }

        /// <summary>
        /// Builds a grid-with-form routes view for the given filter and page. The edit icon opens
        /// that routing page in the same tab, and the order column and grid footer are hidden.
        /// </summary>
        private OzGPC CreateRoutes(string prefix, System.Linq.Expressions.Expression<System.Func<OzRoutingRule, bool>> expression, string link, string headerTitle,string headerImg)
        {
            OzGPC_Hyperlink editHref = new OzGPC_Hyperlink(prefix+"?a="+link, new OzGPC_Image("/image/edit.svg"),OzTargetPage._self);
            editHref.CSS.Box.MarginRight = "3px";
            editHref.CSSUpdate();
            var c = new OzGPC_Routes_NiceGrid(expression,link,OzAdminType.GridWithForm);
            c.PageGrid.Orientation = OzListItemType.Vertical;
            c.PageGrid.Grid.ActionsButtons.Add(editHref);
            c.PageGrid.Grid.Display.Title = CreateRoutesHeader(headerTitle,headerImg);
            c.PageGrid.Grid.Display.OrderColumnVisible = false;
            c.PageGrid.Grid.Model.IsFooterHidden = true;
            c.PageGrid.Grid.DisposeSearchAndRefresh();
            return c;
        }

        /// <summary>
        /// The header reads left to right as title, gateway, arrow, user; the arrow image passed in
        /// is what tells incoming from outgoing.
        /// </summary>
        private OzGPC CreateRoutesHeader(string title,string arrowImg)
        {
            OzGPC_List header = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "5px" };
            header.CSS.Box.Flex = "1";
            header.CSS.Box.AlignItems = BoxAlignItems.Center;
            header.CSS.Box.PaddingLeft = "1em";
            header.CSSUpdate();
            OzGPC_Label routeLabel = new OzGPC_Label(title);
            routeLabel.AddClass("dobozcaption");
            header.Add(routeLabel);
            
            OzGPC_Image imgGateway = new OzGPC_Image("/fronticotower.gif");
            OzGPC_Image routeArrow = new OzGPC_Image(arrowImg);
            OzGPC_Image imgUser = new OzGPC_Image("/fronticouser.svg");
            header.AddItems(imgGateway, routeArrow, imgUser);
            return header;
        }
    }
}
