/*
 * Shows the outbound routing table as a grid of routing rules, filtered by
 * Page_NG_RoutingAll.FilterOutbound and titled "Outbound routing", with no spacing between items.
 */
namespace Ozeki
{
    [OzA_Icon("RouteRightToLeft_top_menu.svg")]
    [OzA_NiceTypeName("Outbound routing")]
    [OzA_Description("This table defines which network connection should be used for outgoing messages.")]
    public class Page_NG_RoutingOutbound : OzGPC_List
    {
        public Page_NG_RoutingOutbound()
        {
            ItemDistance = "0";
            OzGPC_Routes routes = OzGPC_Routes.CreateFilterGrid(x => Page_NG_RoutingAll.FilterOutbound(x), "Outbound routing", false);
            Add(routes);
        }
    }
}
