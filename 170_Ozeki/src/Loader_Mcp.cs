namespace Ozeki
{
    public class Loader_Mcp : OzLoader
    {
        /// <summary>
        /// The MCP server can be added among the services, and MCP users among the users and
        /// applications.
        /// </summary>
        public override void CreateTypes(object context)
        {
            OzTypeSelector_Reg<OzSrv>.RegisterType(typeof(OzSrv_Mcp));
            OzTypeSelector_Reg<IOzSMSApplication>.RegisterType(typeof(OzC_McpUser));
            OzAuthenticationProviderNetworkUser.InstallIfNotInstalled();
        }
    }
}
