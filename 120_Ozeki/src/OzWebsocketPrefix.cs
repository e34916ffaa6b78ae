namespace Ozeki
{
    /// <summary>
    /// Holds a WebSocket listen address and renders it as "&lt;protocol
    /// name&gt;://&lt;Host&gt;:&lt;Port&gt;/".
    /// </summary>
    public class OzWebsocketPrefix
    {
        public string ProtocolName { get; private set; }
        private OzWebsocketProtocol _protocol;
        public string Host = default;
        public int Port = default;

        public OzWebsocketProtocol Protocol
        {
            get
            {
                return this._protocol;
            }
            // Sets ProtocolName together with Protocol, so the two stay in step whenever they are
            // set through this property.
            set
            {
                this._protocol = value;
                this.ProtocolName = OzA_NiceTypeName.Get(this.Protocol);
            }
        }

        public OzWebsocketPrefix()
        {

        }
        public OzWebsocketPrefix(OzWebsocketProtocol protocol, string host, int port)
        {
            this.Protocol = protocol;
            this.Host = host;
            this.Port = port;
        }

        public override string ToString()
        {
            return OzA_NiceTypeName.Get(this.Protocol) + "://" + this.Host + ":" + this.Port + "/";
        }

    }
}
