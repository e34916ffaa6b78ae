/*
 * Adapts a System.Net HttpListenerContext to the program's context interface. The request and
 * response wrappers are built once in the constructor, so every read of Request or Response
 * returns the same wrapper objects and shares the response's IsClosed state.
 */
using System;
using System.Net;
using System.Net.WebSockets;
using System.Threading.Tasks;

namespace Ozeki
{
    /// <summary>
    /// Wraps a System.Net context and builds the request and response wrappers once.
    /// </summary>
    public class OzHttpListenerContextDotNet : IOzHttpListenerContext
    {
        private HttpListenerContext _context;
        private OzHttpListenerResponseDotNet _response;
        private OzHttpListenerRequestDotNet _request;

        public OzHttpListenerContextDotNet(HttpListenerContext context)
        {
            _context = context;
            _response = new OzHttpListenerResponseDotNet(_context.Response);
            _request = new OzHttpListenerRequestDotNet(_context.Request);
        }

        public IOzHttpListenerRequest Request => _request;
        public IOzHttpListenerResponse Response => _response;

        public Task<HttpListenerWebSocketContext> AcceptWebSocketAsync(string subProtocol)
        {
            return _context.AcceptWebSocketAsync(subProtocol);
        }

        public override string ToString()
        {
            // Request is set in the constructor, so this normally returns the raw URL of the
            // request.
            if (Request == null)
                return String.Empty;
            return Request.RawUrl;
        }
    }
}
