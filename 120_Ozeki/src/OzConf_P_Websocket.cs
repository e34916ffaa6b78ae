namespace Ozeki
{
    /// <summary>
    /// Klasa objektu konfiguracji WebSocket.
    /// </summary>
    [System.Runtime.Serialization.DataContract(Name = "OzConf_P_Websocket", Namespace = "Ozeki")]
    class OzConf_P_Websocket : OzConf_P
    {
        /// <summary>
        /// Konstruktor.
        /// </summary>
        public OzConf_P_Websocket()
            : this("WebsocketSrv")
        {
        }

        /// <summary>
        /// Konstruktor.
        /// </summary>		
        /// <param name="name">Nazwa konfiguracji.</param>
        public OzConf_P_Websocket(string name)
            : base(name)
        { }
    }
}
