namespace Ozeki
{
    /// <summary>
    /// One listener prefix of the web server, e.g. "https://+:9515/".
    /// </summary>
    public class OzHttpPrefix
    {
        public string Protocol { get; set; }

        public string Host { get; set; }

        public int Port { get; set; }

        public OzHttpPrefix(string protocol, string host, int port)
        {
            Protocol = protocol;
            Host = host;
            Port = port;
        }

        public override string ToString()
        {
            return Protocol + "://" + Host + ":" + Port + "/";
        }
    }
}
