/*
 * Shows a routing grid limited to inbound rules, using Page_RoutingAll.FilterInbound as the grid's
 * fixed predicate, the same test behind the Inbound checkbox.
 */
using System.Linq;
using Ozeki.Base;

namespace Ozeki
{
    [OzA_NiceTypeName("Inbound routing")]
    [OzA_Description("This table defines what should happen to a message that is received from a mobile phone.")]
    [OzA_Icon("RouteLeftToRight_top_menu.svg")]
    public class Page_RoutingInbound : OzGPC_List
    {
        public Page_RoutingInbound()
        {
            ItemDistance = "0";
            OzGPC_Routes grid = OzGPC_Routes.CreateFilterGrid(x => Page_RoutingAll.FilterInbound(x), "Inbound routing", false);
            Add(grid);
        }
    }
}
