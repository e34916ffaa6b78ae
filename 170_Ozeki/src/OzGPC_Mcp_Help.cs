/*
 * Builds a help panel that shows a sample MCP client configuration as read-only JSON, with a Copy
 * button. The constructor lays out a title, an HTML note, and a horizontal row that holds the code
 * editor and the button. The JSON is filled from getServerUrl and getApiKey. getServerUrl prefers
 * the HTTPS address of the first OzSrv_Mcp over the HTTP one. getApiKey uses the connection's
 * OzPowerApiKey chunk or falls back to a placeholder bearer token. The Copy button's browser
 * script finds the editor's text area by its ID.
 */
using Ozeki.Media;
using System.Text.Encodings.Web;
using System.Text.Unicode;

namespace Ozeki
{
    class OzGPC_Mcp_Help : OzGPC_List
    {
        /// <summary>
        /// May be null; getApiKey then returns the placeholder token.
        /// </summary>
        private readonly OzC _connection;

        /// <summary>
        /// With no connection, the generated JSON always shows the placeholder API key.
        /// </summary>
        public OzGPC_Mcp_Help()
            : this(null)
        {
        }


        public OzGPC_Mcp_Help(OzC c)
        {
            _connection = c;

            Orientation = OzListItemType.Horizontal;
            ItemDistance = "5px";

            CSS.Box.Margin = "10px";
            CSS.Box.MaxWidth = "400px";

            CSSUpdate();

            var title = new OzGPC_SectionTitle("MCP Agent Configuration");

            var description = new OzGPC_Label("Example MCP agent configuration with server URL and Bearer token authentication.<br><br><i>Note: Replace the Authorization header value with the API key generated in the Configure / Advanced / API Key section.</i>", OzGPC_Label.ContentMode.Html);

            // The URL and the key are read once, at construction, so the panel shows the values
            // from the time it was built.
            var configJson = GetConfigJson(getServerUrl(), getApiKey());

            var textArea = new OzGPC_CodeEditor(SolvaVexSyntax.JSON, configJson, isReadOnly: true, enableScrolling: true);
            textArea.CSS.Box.Width = "100%";
            textArea.CSSUpdate();

            // The copy script looks the editor's inner text area up by ID, so it needs that ID.
            var copyBtn = createBtnCopy(textArea.TextArea.ID);
            // An automatic left margin pushes the button to the right end of the row.
            copyBtn.CSS.Box.MarginLeft = "auto";
            copyBtn.CSSUpdate();

            var listTemp = new OzGPC_List();
            listTemp.Orientation = OzListItemType.Horizontal;
            listTemp.ItemDistance = "5px";
            listTemp.CSS.Box.Width = "100%";
            listTemp.CSSUpdate();

            listTemp.AddItems([textArea, copyBtn]);

            AddItems(title, description, listTemp);
        }

        private string getServerUrl()
        {
            OzSrv_Mcp? srv = OzSrvManager.Instance.Select().Where(x => x is OzSrv_Mcp).Query().OfType<OzSrv_Mcp>().FirstOrDefault();
            if (srv == null)
            {
                return "127.0.0.1";
            }

            if (srv.Conf_WebServer.HttpsPortEnabled)
            {
                return $@"https://{OzFeatureMyComputer.Instance.IPAddress}:{srv.Conf_WebServer.Port}/mcp";
            }

            if (srv.Conf_WebServer.HttpPortEnabled)
            {
                return $@"http://{OzFeatureMyComputer.Instance.IPAddress}:{srv.Conf_WebServer.HttpPort}/mcp";
            }

            // Neither port is enabled, so the same bare fallback is returned.
            return "127.0.0.1";
        }

        private string getApiKey()
        {
            // A missing connection, a missing OzPowerApiKey and an empty key chunk each yield
            // "Bearer your.api.key".
            OzC? con = _connection;
            if (con == null)
            {
                return "Bearer your.api.key";
            }

            OzPowerApiKey? power = con.PowerHost.GetPower<OzPowerApiKey>();
            if (power == null)
            {
                return "Bearer your.api.key";
            }

            if (string.IsNullOrEmpty(power.ApiKeyChunk))
            {
                return "Bearer your.api.key";
            }

            // Otherwise the key chunk is prefixed with "Bearer " to form the Authorization header
            // value.
            return @"Bearer " + power.ApiKeyChunk;
        }

        private OzGPC_Button createBtnCopy(string textBoxGpcId)
        {
            var btnCopy = new OzGPC_Button("Copy")
            {
                Class = "OzGreenControlButton OzControlButton",
            };

            // Any existing OnClick script is removed, so the copy script installed next replaces
            // it.
            btnCopy.JS.Script.Scripts.TryRemove(OzScriptType.OnClick, out _);
            // The script stops if the element is missing. It copies value or textContent, falling
            // back to an empty string, and logs clipboard failures to the console.
            btnCopy.JS.Script.InitScript(OzScriptType.OnClick, @"const tb = document.getElementById('" + textBoxGpcId + @"');if (!tb) return;navigator.clipboard.writeText(tb.value || tb.textContent || '').catch(err => console.error('Copy failed', err));");

            return btnCopy;
        }

        private static string GetConfigJson(string url, string authorization)
        {
            // The $$ raw string keeps single braces as literal JSON; only {{url}} and
            // {{authorization}} are interpolated.
            return $$"""
            {
              "mcpServers": {
                "ozekisms": {
                  "type": "remote",
                  "url": "{{url}}",
                  "headers": {
                    "Authorization": "{{authorization}}"
                  },
                  "timeout": 15000
                }
              }
            }
            """;
        }
    }
}
