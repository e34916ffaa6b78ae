/*
 * Shows all routing rules in one filter grid, with Inbound and Outbound checkboxes and Source and
 * Destination combo filters. A ViewRoutes request parameter can preset the checkboxes to one
 * direction. The two static direction tests are also used by the inbound and outbound routing
 * pages.
 */
using System.Linq.Expressions;
using Ozeki.Base;
using Ozeki.Gui;

namespace Ozeki
{
    [OzA_NiceTypeName("Routing")]
    [OzA_Description("This table defines where messages should go based on conditions.")]
    [OzA_Icon("RouteRightToLeft_top_menu.svg")]
    public class Page_RoutingAll : OzGPC_List
    {
        private OzGPC_Routes grid;
        private OzGridFilterCheckbox<OzRoutingRule> inboxFilter;
        private OzGridFilterCheckbox<OzRoutingRule> outboxFilter;

        public Page_RoutingAll()
        {
            ItemDistance = "0";
            CSS.Box.Width = "100%";
            CSSUpdate();
            // The grid's base predicate accepts every rule, so any narrowing comes from the
            // filters added below.
            grid = OzGPC_Routes.CreateFilterGrid(x => true, "Routing", false);
            inboxFilter = grid.PageGrid.Grid.FilterManager.AddCheckbox("Inbound", x => FilterInbound(x), false);
            outboxFilter = grid.PageGrid.Grid.FilterManager.AddCheckbox("Outbound", x => FilterOutbound(x), false);
            grid.PageGrid.Grid.FilterManager.AddComboGenericFilter<OzC>(null, x => x.Source, "- Source -", null);
            grid.PageGrid.Grid.FilterManager.AddComboGenericFilter<OzC>(null, x => x.Destination, "- Destination -", null);
            Add(grid);
        }

        public override void IndexB(OzHttpRequestParams requestParams)
        {
            // Only the exact values Inbound and Outbound change the checkboxes; any other value,
            // or a missing parameter, leaves them unchanged.
            if (requestParams.RequestParamList.ContainsKey("ViewRoutes"))
            {
                string viewParam = requestParams.RequestParamList["ViewRoutes"];
                if (viewParam == "Inbound")
                {
                    inboxFilter.Check(true, requestParams);
                    outboxFilter.UnCheck(true, requestParams);
                }
                else if (viewParam == "Outbound")
                {
                    inboxFilter.UnCheck(true, requestParams);
                    outboxFilter.Check(true, requestParams);
                }
            }
            base.IndexB(requestParams);
        }

        /// <summary>
        /// A rule is inbound when its source is a network connection, or when it takes any source
        /// and delivers to an SMS application.
        /// </summary>
        public static bool FilterInbound(OzRoutingRule x)
        {
            if (x.Source is IOzSMSNetConnection)
            {
                return true;
            }
            else if (x.Source is OzC_Any && x.Destination is IOzSMSApplication)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A rule is outbound only when its source is an SMS application, whatever the destination.
        /// </summary>
        public static bool FilterOutbound(OzRoutingRule x)
        {
            if (x.Source is IOzSMSApplication)
            {
                return true;
            }
            return false;
        }
    }
}
