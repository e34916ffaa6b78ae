/*
 * Shows the inbound routing table as a grid of routing rules, filtered by
 * Page_NG_RoutingAll.FilterInbound and titled "Inbound routing", with no spacing between list
 * items.
 */
using System.Linq;

namespace Ozeki
{
    [OzA_Icon("RouteLeftToRight_top_menu.svg")]
    [OzA_NiceTypeName("Inbound routing")]
    [OzA_Description("This table defines what should happen to a message that is received from a mobile phone.")]
    public class Page_NG_RoutingInbound : OzGPC_List
    {
        public Page_NG_RoutingInbound()
        {
            ItemDistance = "0";
            OzGPC_Routes routes = OzGPC_Routes.CreateFilterGrid(x => Page_NG_RoutingAll.FilterInbound(x), "Inbound routing", false);
            Add(routes);
        }
    }

    
}
