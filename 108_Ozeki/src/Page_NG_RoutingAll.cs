/*
 * Shows every routing rule in one grid with Inbound and Outbound checkbox filters and Source and
 * Destination combo filters. A request can preset the checkboxes through the ViewRoutes parameter
 * before the base handles it.
 */
namespace Ozeki
{
    using System.Linq;

    [OzA_Icon("RouteRightToLeft_top_menu.svg")]
    [OzA_NiceTypeName("Routing")]
    [OzA_Description("This table defines where messages should go based on conditions.")]
    public class Page_NG_RoutingAll : OzGPC_List
    {
        OzGPC_Routes grid;
        OzGridFilterCheckbox<OzRoutingRule> inboxFilter, outboxFilter;

        public Page_NG_RoutingAll()
        {
            ItemDistance = "0";
            CSS.Box.Width = "100%";
            CSSUpdate();

            // x => true keeps every rule; only the checkboxes and combos narrow the view.
            grid = OzGPC_Routes.CreateFilterGrid(x => true, "Routing", false);

            inboxFilter = grid.PageGrid.Grid.FilterManager.AddCheckbox("Inbound", x => FilterInbound(x), false);
            outboxFilter = grid.PageGrid.Grid.FilterManager.AddCheckbox("Outbound", x => FilterOutbound(x), false);

            grid.PageGrid.Grid.FilterManager.AddComboGenericFilter<OzC>(null, x => x.Source, "- Source -", null);
            grid.PageGrid.Grid.FilterManager.AddComboGenericFilter<OzC>(null, x => x.Destination, "- Destination -", null);

            Add(grid);
        }

        public override void IndexB(OzHttpRequestParams requestParams)
        {
            if (requestParams.RequestParamList.ContainsKey("ViewRoutes"))
            {
                string viewRoutes = requestParams.RequestParamList["ViewRoutes"];
                // Only the exact values "Inbound" and "Outbound" change the checkboxes; any other
                // value, or a missing parameter, leaves them as they were.
                if (viewRoutes == "Inbound")
                {
                    inboxFilter.Check(true, requestParams);
                    outboxFilter.UnCheck(true, requestParams);
                }
                else if (viewRoutes == "Outbound")
                {
                    inboxFilter.UnCheck(true, requestParams);
                    outboxFilter.Check(true, requestParams);
                }
            }
            base.IndexB(requestParams);
        }

        /// <summary>
        /// A rule counts as inbound when its source is a network connection, or when its source is
        /// an OzC_Any and its destination is an application.
        /// </summary>
        public static bool FilterInbound(OzRoutingRule x)
        {
            //Filtering for any route from a network connection as source.
            if (x.Source is IOzSMSNetConnection)
            {
                return true;
            }

            //Filtering for any route from any source to an application as destination
            if ((x.Source is OzC_Any) && (x.Destination is IOzSMSApplication))
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Outbound is decided by the source alone; the destination is not checked, so an
        /// application-to-application rule counts as outbound.
        /// </summary>
        public static bool FilterOutbound(OzRoutingRule x)
        {
            //Filtering for any route from an application as source.
            if (x.Source is IOzSMSApplication)
            {
                return true;
            }
            return false;
        }
    }
}
