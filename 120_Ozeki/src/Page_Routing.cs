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
        public Page_Routing()
        {
        }
    }
}
