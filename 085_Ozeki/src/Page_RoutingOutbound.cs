/*
 * Shows a routing grid limited to outbound rules, using Page_RoutingAll.FilterOutbound as the
 * grid's fixed predicate, the same test behind the Outbound checkbox.
 */
using Ozeki.Base;
using Ozeki.Gui;

namespace Ozeki
{
    [OzA_NiceTypeName("Outbound routing")]
    [OzA_Description("This table defines which network connection should be used for outgoing messages.")]
    [OzA_Icon("RouteRightToLeft_top_menu.svg")]
    public class Page_RoutingOutbound : OzGPC_List
    {
        public Page_RoutingOutbound()
        {
            ItemDistance = "0";
            OzGPC_Routes grid = OzGPC_Routes.CreateFilterGrid(x => Page_RoutingAll.FilterOutbound(x), "Outbound routing", false);
            Add(grid);
        }
    }
}
