namespace Ozeki
{
    /// <summary>
    /// The configuration form of a routing rule.
    /// </summary>
    public class OzGPC_ConfigFormRoute : OzGPC_ConfigForm
    {
        public OzGPC_ConfigFormRoute(OzRoutingRule rule) : base(rule)
        {
            AddClass("ConfigFormRoute");
        }
    }
}
