using System;
using System.IO;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Settings of the built-in web server: the HTTPS and HTTP ports and whether each is used, the
    /// certificate of HTTPS, the folder of static files and what is logged.
    /// </summary>
    [Serializable]
    [OzA_NiceTypeName("Webserver settings")]
    [DataContract(Name = "OzConf_WebServer", Namespace = "Ozeki")]
    public class OzConf_WebServer : OzConf
    {
        public OzConf_WebServer()
            : this("Webserver config")
        {
        }

        public OzConf_WebServer(string name)
            : base(name)
        {
            Port = ProgramSettings.ReleasePortHTTPS;
            HttpPort = ProgramSettings.ReleasePortHTTP;
            HttpsPortEnabled = true;
            HttpPortEnabled = true;
            LogHttpRequests = true;
        }

        /// <summary>
        /// The HTTPS port.
        /// </summary>
        [DataMember]
        [OzA_Validator(typeof(OzValidator_Port))]
        [OzA_Form("Port", Type = typeof(OzGPC_PortEditor), Label = "HTTPS port", GroupBox = "HTTPS", TabPage = TAB_GENERAL)]
        public virtual int Port { get; set; }

        [DataMember]
        [OzA_Validator(typeof(OzValidator_Port))]
        [OzA_Form("HttpPort", Type = typeof(OzGPC_PortEditor), Label = "HTTP port", GroupBox = "HTTP", TabPage = TAB_GENERAL)]
        public virtual int HttpPort { get; set; }

        [DataMember]
        [OzA_Form("HttpsPortEnabled", Type = typeof(OzGPC_CheckBox), Label = "", After = "Enable HTTPS", GroupBox = "HTTPS", TabPage = TAB_GENERAL)]
        public bool HttpsPortEnabled { get; set; }

        [DataMember]
        [OzA_Form("HttpPortEnabled", Type = typeof(OzGPC_CheckBox), Label = "", After = "Enable HTTP", GroupBox = "HTTP", TabPage = TAB_GENERAL)]
        public bool HttpPortEnabled { get; set; }

        /// <summary>
        /// The certificate HTTPS uses; null until one is chosen or created.
        /// </summary>
        [DataMember]
        public OzCertificate Certificate { get; set; }

        private string _wwwRoot;

        /// <summary>
        /// Folder of the static files the web server serves.
        /// </summary>
        [DataMember]
        public string WWWRoot
        {
            get { return string.IsNullOrEmpty(_wwwRoot) ? Path.Combine(ZenbeNex.DataDir, "Web", "WWWRoot") : _wwwRoot; }
            set { _wwwRoot = value; }
        }

        [DataMember]
        [OzA_Form("LogHttpRequests", Type = typeof(OzGPC_CheckBox), Label = "", After = "Log HTTP requests", GroupBox = "Logging", TabPage = "Logs")]
        public bool LogHttpRequests { get; set; }

        [DataMember]
        [OzA_Form("LogWssRequests", Type = typeof(OzGPC_CheckBox), Label = "", After = "Log websocket requests", GroupBox = "Logging", TabPage = "Logs")]
        public bool LogWssRequests { get; set; }

        [DataMember]
        [OzA_Form("LogRequestFilters", Type = typeof(OzGPC_CheckBox), Label = "", After = "Log request filters", GroupBox = "Logging", TabPage = "Logs")]
        public bool LogRequestFilters { get; set; }

        /// <summary>
        /// The HTTPS listener prefix on all addresses, e.g. "https://+:9515/".
        /// </summary>
        public OzHttpPrefix GetHttpsServerPrefix()
        {
            return new OzHttpPrefix("https", "+", Port);
        }

        public OzHttpPrefix GetHttpServerPrefix()
        {
            return new OzHttpPrefix("http", "+", HttpPort);
        }
    }
}
