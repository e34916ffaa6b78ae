/*
 * Routing page that shows every routing rule in one filterable grid. The Inbound and Outbound
 * checkboxes filter with the static predicates FilterInbound and FilterOutbound, which the inbound
 * and outbound routing pages also use. A "ViewRoutes" request parameter can preset the checkboxes
 * before the grid renders.
 */
using System.Web;

namespace Ozeki
{
    [OzA_Icon("RouteRightToLeft_top_menu.svg")]
    [OzA_NiceTypeName("Routing")]
    [OzA_Description("This table defines where messages should go based on conditions.")]
    public class Page_NG_RoutingAll : OzGPC_List
    {
        /// <summary>
        /// The checkbox handles are kept so IndexB can set them for each request.
        /// </summary>
        private OzGPC_Routes grid;
        private OzGridFilterCheckbox<OzRoutingRule> inboxFilter;
        private OzGridFilterCheckbox<OzRoutingRule> outboxFilter;
        public Page_NG_RoutingAll()
            : base()
        {
            ItemDistance = "0";
            CSS.Box.Width = "100%";
            CSSUpdate();

            // The predicate accepts every rule, so narrowing comes only from the filters added
            // below.
            grid = OzGPC_Routes.CreateFilterGrid(x => true, "Routing", false, OzAppModbusGw.Instance.AppName);
            inboxFilter = grid.PageGrid.Grid.FilterManager.AddCheckbox("Inbound", x => FilterInbound(x), false);
            outboxFilter = grid.PageGrid.Grid.FilterManager.AddCheckbox("Outbound", x => FilterOutbound(x), false);
            // Combo filters that narrow the grid by a rule's source or destination connection.
            grid.PageGrid.Grid.FilterManager.AddComboGenericFilter<OzC>(null, x => x.Source, "- Source -", null);
            grid.PageGrid.Grid.FilterManager.AddComboGenericFilter<OzC>(null, x => x.Destination, "- Destination -", null);

            Add(grid);
        }

        public override void IndexB(OzHttpRequestParams requestParams)
        {
            // Only "Inbound" or "Outbound" change the checkboxes; any other value leaves them as
            // they were. This is done before base.IndexB so the grid renders with the new filter
            // state.
            if (requestParams.RequestParamList.ContainsKey("ViewRoutes"))
            {
                var viewRoutes = requestParams.RequestParamList["ViewRoutes"];
                if(viewRoutes == "Inbound")
                {
                    inboxFilter.Check(true, requestParams);
                    outboxFilter.UnCheck(true, requestParams);
                }
                else if(viewRoutes == "Outbound")
                {
                    inboxFilter.UnCheck(true, requestParams);
                    outboxFilter.Check(true, requestParams);
                }
            }
            base.IndexB(requestParams);
        }

        /// <summary>
        /// A rule is inbound if it comes from a network connection, or from a wildcard source into
        /// an application. For example, source OzC_Any with destination an IOzSMSApplication gives
        /// true.
        /// </summary>
        public static bool FilterInbound(OzRoutingRule x)
        {
            if (x.Source is IOzSMSNetConnection)
                return true;

            if (x.Source is OzC_Any && x.Destination is IOzSMSApplication)
                return true;

            return false;
        }

        /// <summary>
        /// Only the source is checked. A rule from a wildcard to a network connection matches
        /// neither filter.
        /// </summary>
        public static bool FilterOutbound(OzRoutingRule x)
        {
            if (x.Source is IOzSMSApplication)
                return true;

            return false;
        }

    }
}
