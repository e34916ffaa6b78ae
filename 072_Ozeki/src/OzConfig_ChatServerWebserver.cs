/*
 * Web server config entry for the chat server, defaulting to HTTPS on 9010 and HTTP on 9011 and
 * clamping stored ports to those defaults when they are out of range. The constructor and
 * creation-time init both enable both protocols. FenreRaChatServer may later raise the ports in
 * steps of two when they are busy, writing through the setters here. ToString produces the line
 * logged when the web server starts.
 */
using System;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Config item for webserver
    /// </summary>
    [OzA_NiceTypeName("Webserver settings")]
    [System.Runtime.Serialization.DataContract(Name = "OzConfig_ChatServerWebserver", Namespace = "Ozeki")]
    [OzA_FormHeader(
        DescriptionLabel = "The configuration of the chatserver's built in webserver.")]
    public class OzConfig_ChatServerWebserver : OzConf_WebServer
    {
        public static string ConfigurationName = "Webserver settings";
        public const int CHATSERVER_HTTPS_PORT = 9010;
        public const int CHATSERVER_HTTP_PORT = 9011;

        /// <summary>
        /// Backing field for Port, which carries the HTTPS port; Port's getter may overwrite it.
        /// </summary>
        private int _httpsPort;

        int _httpPort;

        public override string Name
        {
            get { return ConfigurationName; }
        }
        public override string ID
        {
            get { return ConfigurationName; }
        }

        /// <summary>
        /// port for webserver to listen on
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [OzA_Validator(typeof(OzValidator_Port))]
        [OzA_Form("HttpsServerPort", Type = typeof(OzGPC_PortEditor), Label = "HTTPS Port", CSSStyle = "width: 80px", TabPage = "General", GroupBox = "HTTPS", Description = "Please provide the HTTPS webserver settings. The built in webserver makes it possible for you to access the chat from a webbrowser.", Popup = "This should be a free TCP/IP port. This is the port where the webserver will listen using the HTTPS protocol.<BR><BR>You will be able to access the server using https://localhost:port on this port<BR><BR>This setting takes effect after chat server restart.", Order = 100, After = "1-65535")]
        public override int Port
        {
            set
            {
                _httpsPort = value;
            }
            get
            {
                // Any value below 10 or above 65535 is replaced and stored, so 0 from an empty
                // entry and 70000 both read back as 9010, while 10 itself is kept.
                if (_httpsPort < 10 || _httpsPort > 65535)
                    _httpsPort = CHATSERVER_HTTPS_PORT;

                return _httpsPort;
            }
        }

        /// <summary>
        /// port for webserver to listen on
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [OzA_Validator(typeof(OzValidator_Port))]
        [OzA_Form("HttpServerPort", Type = typeof(OzGPC_PortEditor), Label = "HTTP Port", CSSStyle = "width: 80px", TabPage = "General", GroupBox = "HTTP", Description = "Please provide the HTTP port. HTTP is the classic protocol used over the internet. It should be enabled for compatibility purposes.", Popup = "This should be a free TCP/IP port. This is the port where the webserver will listen.<BR><BR>Your URL will be http://localhost:port<BR><BR>This setting takes effect after service restart.", After = "1-65535", Order = 120)]
        public override int HttpPort
        {
            set
            {
                _httpPort = value;
            }
            get
            {
                // Same clamp for the HTTP port: 5 becomes 9011, while 65535 is kept.
                if (_httpPort < 10 || _httpPort > 65535)
                    _httpPort = CHATSERVER_HTTP_PORT;

                return _httpPort;
            }
        }
        /// <summary>
        /// Entity initialization
        /// </summary>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            // Repeats the constructor's defaults, but only on creation, so a loaded entry keeps
            // its saved ports and enabled flags.
            if (createAction == OzCreateAction.Created)
            {
                HttpsPortEnabled = true;
                Port = CHATSERVER_HTTPS_PORT;
                HttpPortEnabled = true;
                HttpPort = CHATSERVER_HTTP_PORT;
            }
        }
        /// <summary>
        /// default constructor
        /// </summary>
        public OzConfig_ChatServerWebserver()
        {
            // Defaults are also set here, so an instance made by SelectByType through
            // Activator.CreateInstance has valid ports before any init call.
            HttpsPortEnabled = true;
            Port = CHATSERVER_HTTPS_PORT;
            HttpPortEnabled = true;
            HttpPort = CHATSERVER_HTTP_PORT;
        }
        /// <summary>
        /// overriden
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("Webserver configuration: "));

            if (HttpsPortEnabled)
            {
                sb.Append(string.Format("https://+:{0}", Port));
                sb.Append("; ");
            }

            sb.Append(string.Format("http://+:{0}", HttpPort));

            return sb.ToString();
        }
    }
}
