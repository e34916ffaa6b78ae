/*
 * Implements the MCP web server service. On first creation it sets up an auth provider for network
 * users, empty MCP settings, and two enabled listeners: HTTPS on 9528 and HTTP on 9529. Connecting
 * installs an OzHttpRequestFilter_Mcp built from the web server and auth settings, with CORS
 * origins parsed from Conf_Mcp. Disconnecting removes and disposes that filter. _currentFilter
 * holds the filter between the two calls.
 */
using Ozeki.Media;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Unicode;

namespace Ozeki
{
    [OzA_NiceTypeName("MCP server")]
    [OzA_Icon("OzSMSServiceSMPP_Icon.svg")]
    [OzA_Description(Description = "The MCP (Model Context Protocol) server exposes an interface that enables external MCP clients to establish a connection with your system and perform SMS send/receive operations.")]
    [OzA_FormHeader(DescriptionLabel = "Please configure your MCP server.")]
    [DataContract(Name = "OzSrv_Mcp", Namespace = "Ozeki")]
    class OzSrv_Mcp : OzWebserver, IOzSingleInstance, IOzUpdateNotification
    {
        //IMPL/ OzSrv /////////////////////////////////////////////////////////

        [OzA_Form("Conf_AuthProvider")]
        [DataMember]
        public OzConf_AuthProvider Conf_AuthProvider { get; set; }

        [OzA_Form("Conf_Mcp")]
        [DataMember]
        public OzConf_Mcp Conf_Mcp { get; set; }


        private void initConfigAuthProvider()
        {
            Conf_AuthProvider = new OzConf_AuthProvider();
            Conf_AuthProvider.SetAuthProviderToNetworkUser();
        }

        private void initConfigMcp()
        {
            Conf_Mcp = new OzConf_Mcp();
        }

        private void initConfigWebserver()
        {
            // HTTPS listens on Conf_WebServer.Port and HTTP on HttpPort. OzC_McpUser and the help
            // panel build their URLs from these same fields.
            int httpsPortDefault = 9528;
            int httpPortDefault = 9529;
            Conf_WebServer = new OzConf_WebServer();
            Conf_WebServer.Port = httpsPortDefault;
            Conf_WebServer.HttpsPortEnabled = true;
            Conf_WebServer.HttpPort = httpPortDefault;
            Conf_WebServer.HttpPortEnabled = true;
        }


        //IMPL/ OzManagedItem /////////////////////////////////////////////////

        protected override void PerformConnect()
        {
            // The base connect runs before the MCP filter is created and added.
            base.PerformConnect();

            this._currentFilter = new OzHttpRequestFilter_Mcp(Conf_WebServer, Conf_AuthProvider);
            // Without configured origins the filter's own CORS setting is left as it is. Otherwise
            // entries are split on commas, semicolons and line breaks and then trimmed, so "a,
            // b;c" becomes a, b and c.
            if (!string.IsNullOrEmpty(Conf_Mcp.CorsAllowedOrigins))
            {
                this._currentFilter.CorsAllowedOrigins = Conf_Mcp.CorsAllowedOrigins.Split([',', ';', '\r', '\n'], StringSplitOptions.RemoveEmptyEntries)
                                                                                    .Select(s => s.Trim()).ToArray();
            }

            // The filter is added only after its CORS origins are set.
            this.AddFilter(this._currentFilter);
        }

        protected override void PerformDisconnect()
        {
            base.PerformDisconnect();

            // The filter is removed from the server, disposed, and cleared, so a later disconnect
            // with no filter does nothing.
            var filter = _currentFilter;
            if (filter != null)
            {
                RemoveFilter(filter);
                filter.Dispose();
                _currentFilter = null;
            }
        }


        //IMPL/ OzDisposeable /////////////////////////////////////////////////

        protected override void PerformLoadedOrCreated2(OzCreateAction createAction)
        {
            base.PerformLoadedOrCreated2(createAction);

            // Only a newly created service gets default configs; a loaded one keeps its
            // deserialized settings.
            if (createAction == OzCreateAction.Created)
            {
                initConfigAuthProvider();
                initConfigMcp();
                initConfigWebserver();
            }
        }

        //PRIVATE /////////////////////////////////////////////////////////////

        private OzHttpRequestFilter_Mcp _currentFilter;
    }
}
