/*
 * Wraps a SocketHttpListener request context behind the Oz request and response interfaces. The
 * constructor builds both wrappers once, and the properties return those same instances on every
 * read.
 */
using System;
using System.Net.WebSockets;
using System.Threading.Tasks;
using SocketHttpListener.Net;

namespace Ozeki
{
    public class OzHttpListenerContextMono : IOzHttpListenerContext
    {
        private HttpListenerContext _context;
        private OzHttpListenerResponseMono _response;
        private OzHttpListenerRequestMono _request;

        public OzHttpListenerContextMono(HttpListenerContext context)
        {
            _context = context;
            _response = new OzHttpListenerResponseMono(_context.Response);
            _request = new OzHttpListenerRequestMono(_context.Request);
        }

        public IOzHttpListenerRequest Request => _request;
        public IOzHttpListenerResponse Response => _response;

        public Task<HttpListenerWebSocketContext> AcceptWebSocketAsync(string subProtocol)
        {
            return null;
        }

        public override string ToString()
        {
            if (Request == null)
                return String.Empty;
            // This gives the raw URL, which the request wrapper reads once and then caches, or the
            // value last set through it.
            return Request.RawUrl;
        }
    }
}
