namespace Ozeki
{
    /// <summary>
    /// Where an HTTP user's API requests are served (OzConf_C_HttpUser.HttpServerMode).
    /// </summary>
    public enum OzHttpServerMode
    {
        /// <summary>
        /// A filter on the GUI web server answers the API, on the GUI's host, port and SSL settings.
        /// </summary>
        [OzA_NiceTypeName("GUI web server (filter)")]
        GuiWebServer,

        /// <summary>
        /// The shared dedicated HTTP API service with a web server of its own.
        /// </summary>
        [OzA_NiceTypeName("Dedicated HTTP service")]
        Server
    }
}
