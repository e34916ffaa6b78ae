/*
 * Defines event data for WebSocket connection and message events. The connection arguments derive
 * the requested page from the request path. The two message classes carry either an account and
 * text, or a connection and a parameter dictionary. Values are fixed in constructors, except
 * Session, which stays publicly settable.
 */
using Fleck;
using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// A class for connection parameters related to the Websocket. 
    /// </summary>
    public class OzWebsocketConnArgs : OzConnEventArgs
    {
        /// <summary>
        /// The socket connection data 
        /// </summary>
        public OzWebSocketHttpRequest Request { get; private set; }

        /// <summary>
        /// The page from which the Websocket connection started
        /// </summary>
        public string Page { get; private set; }

        /// <summary>
        /// The HTTP session of the Websocket server
        /// </summary>
        public OzHttpSession Session { get; set; }

        /// <summary>
        /// Constructor of the class
        /// </summary>		
        public OzWebsocketConnArgs(OzP connHandler, OzWebSocketHttpRequest request)
            : base(connHandler)
        {
            Request = request;
            // The page is the text between "/?a=" and the next "&", then URL-decoded. For example,
            // path "/?a=index.html&b=1" gives "index.html", and a path without "/?a=" gives an
            // empty string.
            Page = OzHttpUtility.UrlDecode(GetSubstringByString("/?a=", "&", request.Path));
        }

        /// <summary>
        /// Returns the part of c after the first occurrence of a, up to the next b, or up to the
        /// end of c when no b follows. For example, a="/?a=", b="&amp;", c="/?a=x" gives "x".
        /// </summary>
        public string GetSubstringByString(string a, string b, string c)
        {
            int start = c.IndexOf(a);
            if (start < 0) return string.Empty;
            start += a.Length;
            // The search for b starts just after a, so any b earlier in c is ignored.
            int end = c.IndexOf(b, start);
            if (end < 0) end = c.Length;
            return c.Substring(start, end - start);
        }
    }

    /// <summary>
    /// A class to read Websocket Protocol Arguments.
    /// </summary>
    public class OzWebsocketMessageArgs : EventArgs
    {
        /// <summary>
        /// Read-only variable, the storing place of the associated connection details.
        /// </summary>
        public OzConf_P Account { get; private set; }

        /// <summary>
        /// Read-only variable, the storing place for the received message.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Constructor of the class.
        /// </summary>	
        /// <param name="account">Connection details.</param>
        /// <param name="message">The received message.</param>
        public OzWebsocketMessageArgs(OzConf_P account, string message)
        {
            Account = account;
            Message = message;
        }
    }

    /// <summary>
    /// A class to read Websocket Messages. 
    /// </summary>
    public class OzWebsocketMessageReceivedArgs : EventArgs
    {
        /// <summary>
        /// The storing place of the Websocket Protocol Information. 
        /// </summary>
        public IWebSocketConnection Info { get; private set; }

        /// <summary>
        /// The stored parameters of the Websocket Protocol. 
        /// </summary>
        public Dictionary<string, string> Parameters { get; private set; }

        /// <summary>
        /// Constructor of the class.
        /// </summary>
        /// <param name="info">Websocket Protocol Information.</param>
        /// <param name="parameters">Parameters.</param>
        public OzWebsocketMessageReceivedArgs(IWebSocketConnection info, Dictionary<string, string> parameters)
        {
            // Both values are stored as given; null is not rejected.
            Info = info;
            Parameters = parameters;
        }
    }
}
