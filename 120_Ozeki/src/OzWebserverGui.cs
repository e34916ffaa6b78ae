using System.IO;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The web server of the GUI: its configuration is the web server feature's, and its filters
    /// answer the health check, the browsers' web sockets, the pages of the GUI (Gui) and then the
    /// files of the web root.
    /// </summary>
    /// <remarks>
    /// The web server feature builds it at every start and lists it among the services; it has no
    /// data contract of its own, so the services' store never saves it.
    /// </remarks>
    [OzA_NiceTypeName("Web GUI server")]
    public class OzWebserverGui : OzWebserver
    {
        public const string ConfigID = "Webserver config";

        private static OzWebserverGui _instance;
        private static readonly object _sync = new object();

        public static OzWebserverGui Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                            _instance = new OzWebserverGui();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// The page a desktop browser shows while the server starts.
        /// </summary>
        public static string LoadingHtmlPath
        {
            get { return Path.Combine(OzFeatureWebserver.WWWRoot, "loading.html"); }
        }

        /// <summary>
        /// Makes the server ready to take filters from other features before it is initialized.
        /// </summary>
        public static void Setup()
        {
            var instance = Instance;
            if (instance.Gui == null)
                instance.Gui = new OzProductGUI();
        }

        public static OzConf_WebServer LoadOrCreateConfig()
        {
            return OzConfigManager.Instance.Select<OzConf_WebServer>(ConfigID, out _);
        }

        /// <summary>
        /// The page generator of the GUI.
        /// </summary>
        public OzHttpResponseGenerator Gui { get; set; }

        /// <summary>
        /// The web sockets of the GUI's browsers.
        /// </summary>
        public OzWebsocketServerGui WebSocketServer { get; } = new OzWebsocketServerGui();

        private OzWebserverGui()
        {
            Name = "Web GUI";
        }

        /// <summary>
        /// Takes the feature's configuration and puts the GUI filters after those other features
        /// inserted.
        /// </summary>
        public void Initialize()
        {
            Setup();
            Conf_WebServer = OzFeatureWebserver.Config ?? LoadOrCreateConfig();
            AddFilter(OzHttpRequestFilterHealth.Instance);
            AddFilter(WebSocketServer);
            AddFilter(Gui);
            AddFilter(OzHttpRequestFilterStaticContent.Instance);
        }

        /// <summary>
        /// A filter added after the GUI's own (e.g. by an application when it starts) goes before
        /// the page generator and the static files, which answer every request left.
        /// </summary>
        public override void AddFilter(OzHttpRequestFilter filter)
        {
            if (Gui == null || filter == Gui || filter == OzHttpRequestFilterStaticContent.Instance)
            {
                base.AddFilter(filter);
                return;
            }
            InsertFilterBefore(Gui, filter);
        }

        protected override bool isConnectOnThread()
        {
            return false;
        }
    }
}
