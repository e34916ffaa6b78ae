/*
 * Gateway home page laid out in four panels: installed connections on the left, users and
 * applications on the right, and inbound and outbound routing grids at the centre top and bottom.
 * Each list panel receives the gateway app, so its captions and icons follow the app's text
 * methods. The two routing grids share CreateRoutes and differ only in the rule filter, edit link,
 * header title and arrow image.
 */
using System;
using System.Linq.Expressions;
using Ozeki.Common;
namespace Ozeki
{
    public class Page_Home_Gateway : Page4Panels
    {
        private OzAppGw _app;
        public Page_Home_Gateway( OzAppGw app )
        {
            // Stored before base.Init because the panel factory methods read _app; the Init
            // override is empty, so a virtual Init call does nothing.
            _app = app;
            base.Init();
        }
        protected override void Init()
        {
            // do nothing
        }
        protected override OzGPC getLeftPanel()
        {
            return new OzGPC_ServiceProviderList( _app );
        }
        protected override OzGPC getRightPanel()
        {
            return new OzGPC_ApplicationList( _app );
        }
        protected override OzGPC getCenterTopPanel()
        {
            return createInboundRouteBox();
        }
        protected override OzGPC getCenterBottomPanel()
        {
            return createOutboundRouteBox();
        }
        private OzGPC createInboundRouteBox()
        {
            return CreateRoutes( x => Page_RoutingAll.FilterInbound( x ), OzAppGw.PageName_Gateway_NavPanelInboundRouting, "Incoming", "fronticonyiljobb.svg" );
        }
        private OzGPC createOutboundRouteBox()
        {
            return CreateRoutes( x => Page_RoutingAll.FilterOutbound( x ), OzAppGw.PageName_Gateway_NavPanelOutboundRouting, "Outgoing", "fronticonyilbal.svg" );
        }
        /// <summary>
        /// Builds a vertical routing grid filtered by the expression. Its edit button opens the
        /// routing page with the matching view in a new window, for example
        /// "?a=Routing&amp;ViewRoutes=Inbound". Search, refresh, the order column and the footer
        /// are removed or hidden to keep the box compact.
        /// </summary>
        private OzGPC CreateRoutes( Expression<Func<OzRoutingRule, bool>> expression, string link, string headerTitle, string headerImg )
        {
            var editButton = new OzGPC_Hyperlink( "?a=" + link, new OzGPC_Image( OzAppSMSGw_Resources.EditGif ), OzTargetPage._blank );
            editButton.CSS.Box.MarginRight = "3px";
            editButton.CSS.Box.MarginTop = "-8px";
            editButton.CSSUpdate();
            var grid = new OzGPC_Routes_NiceGrid( expression, link, OzAdminType.GridWithForm );
            grid.PageGrid.Orientation = OzListItemType.Vertical;
            grid.PageGrid.Grid.ActionsButtons.Add( editButton );
            grid.PageGrid.Grid.Display.Title = CreateRoutesHeader( headerTitle, headerImg );
            grid.PageGrid.Grid.Model.HeaderStyle = "min-height:unset";
            grid.PageGrid.Grid.Display.OrderColumnVisible =false;
            grid.PageGrid.Grid.Model.IsFooterHidden = true;
            grid.PageGrid.Grid.DisposeSearchAndRefresh();
            return grid;
        }
        /// <summary>
        /// The header row is the caption label followed by tower, arrow and user images side by
        /// side; the caller's arrow image sets the direction shown.
        /// </summary>
        private OzGPC CreateRoutesHeader( string title, string arrowImg )
        {
            var list = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "5px" };
            list.CSS.Box.Flex = "1";
            list.CSS.Box.AlignItems = BoxAlignItems.Center;
            list.CSSUpdate();

            var txt = new OzGPC_Label( title );
            txt.AddClass( "dobozcaption BlueCaptionWithIcon" );
            txt.CSS.Box.MarginTop = "0";
            txt.CSS.Box.MarginLeft = "10px";
            txt.CSSUpdate();

            list.Add( txt );

            var towerImg = new OzGPC_Image( OzAppSMSGw_Resources.FrontIcoTower );
            var arrowImg2 = new OzGPC_Image( arrowImg );
            var userImg = new OzGPC_Image( OzAppSMSGw_Resources.FrontIcoUser );
            list.AddItems( towerImg, arrowImg2, userImg );
            return list;
        }
    }
}
