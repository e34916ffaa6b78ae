using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// The HTTP request that opens a websocket: method, path, headers and body as read from the
    /// connection.
    /// </summary>
    public class OzWebSocketHttpRequest
    {
        private readonly IDictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string Method { get; set; }
        public string Path { get; set; }
        public string Body { get; set; }
        public string Scheme { get; set; }
        public byte[] Bytes { get; set; }

        public string this[string name]
        {
            get { return _headers.TryGetValue(name, out string value) ? value : default(string); }
        }

        public IDictionary<string, string> Headers
        {
            get { return _headers; }
        }
    }
}
