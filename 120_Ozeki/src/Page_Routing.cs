namespace Ozeki
{
    /// <summary>
    /// This class allows the management of the routing rules.
    /// </summary>
    [OzA_NiceTypeName("Routing")]
    [OzA_Icon("Routing_icon.svg")]
    [OzA_Description("Rules that decide where messages go.")]
    public class Page_Routing : Page_Manager<OzRoutingRule>
    {
        // The routing table's manager is made on its first use; the page asks for it, so the
        // table shows before any message was routed.
        public Page_Routing() : base(OzRoutingRuleManager.Instance)
        {
        }
    }
}
