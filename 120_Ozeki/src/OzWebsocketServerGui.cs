using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Ozeki
{
    /// <summary>
    /// The web sockets the GUI's browsers open on "/ws": each belongs to the session of its
    /// cookie. Messages go as JSON {type, id, data}; a script for a browser without an open
    /// socket waits in its session for the next poll.
    /// </summary>
    public class OzWebsocketServerGui : OzHttpRequestFilter
    {
        public const string Path = "/ws";

        private readonly ConcurrentDictionary<string, List<WebSocket>> _socketsBySession = new ConcurrentDictionary<string, List<WebSocket>>();

        public override string Name
        {
            get { return "GUI websocket"; }
        }

        public override bool ProcessHttpRequest(IOzHttpListenerContext context)
        {
            if (!context.Request.IsWebSocketRequest || !string.Equals(context.Request.Url?.AbsolutePath, Path, StringComparison.OrdinalIgnoreCase))
                return false;
            if (!OzHttpSessionManager.Instance.FindSession(context, out _, out OzHttpSession session))
            {
                OzHttpResponseGenerator.sendText(context, 403, "text/plain", "No session");
                return true;
            }
            _ = serve(context, session);
            return true;
        }

        private async Task serve(IOzHttpListenerContext context, OzHttpSession session)
        {
            WebSocket socket;
            try
            {
                socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
            }
            catch (Exception e)
            {
                OzLogger.Log(OzFeatureWebserver.LogSourceWebsocket, LogLevel.Warning, "Websocket not accepted. " + e.Message);
                return;
            }

            var list = _socketsBySession.GetOrAdd(session.ID, _ => new List<WebSocket>());
            lock (list)
                list.Add(socket);
            foreach (var script in session.TakeExecutes())
                send(socket, new AjaxMessage(AjaxMessageType.Execute, null, script));

            var buffer = new byte[4096];
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                        break;
                    session.Touch(false);
                }
            }
            catch (WebSocketException)
            {
                // The browser went away.
            }
            finally
            {
                lock (list)
                    list.Remove(socket);
                try { socket.Dispose(); } catch { }
            }
        }

        private List<WebSocket> socketsOf(OzHttpSession session)
        {
            if (session == null || !_socketsBySession.TryGetValue(session.ID, out var list))
                return new List<WebSocket>();
            lock (list)
                return list.Where(x => x.State == WebSocketState.Open).ToList();
        }

        private List<WebSocket> allSockets()
        {
            var result = new List<WebSocket>();
            foreach (var list in _socketsBySession.Values)
                lock (list)
                    result.AddRange(list.Where(x => x.State == WebSocketState.Open));
            return result;
        }

        private static void send(WebSocket socket, AjaxMessage message)
        {
            string json = JsonSerializer.Serialize(new Dictionary<string, string>
            {
                { "type", message.Type.ToString() },
                { "id", message.ID },
                { "data", message.Data }
            });
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            lock (socket)
            {
                try
                {
                    socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                }
                catch (Exception)
                {
                    // A closed socket is dropped when its receive loop ends.
                }
            }
        }

        /// <summary>
        /// Sends the message to the browsers of the session; the sitemap nodes name the pages
        /// showing the component.
        /// </summary>
        public void Send(OzHttpSession session, AjaxMessage message, List<string> sitemapNodes)
        {
            foreach (var socket in socketsOf(session))
                send(socket, message);
        }

        public void Send(List<OzHttpSession> sessions, AjaxMessage message, List<string> sitemapNodes)
        {
            if (sessions == null)
                return;
            foreach (var session in sessions)
                Send(session, message, sitemapNodes);
        }

        /// <summary>
        /// Tells every open browser that the component changed; they fetch it with their next
        /// Ajax request.
        /// </summary>
        public void SendMessage(OzGPC gpc)
        {
            var message = new AjaxMessage(AjaxMessageType.Refresh, gpc.ID, null);
            foreach (var socket in allSockets())
                send(socket, message);
        }

        /// <summary>
        /// Runs the script in the browsers of the session (every browser when no session is
        /// given); a session without an open socket gets it at its next request. False when no
        /// browser could be reached.
        /// </summary>
        public bool SendExecute(OzHttpSession session, string execute, List<string> sitemapNodes)
        {
            var message = new AjaxMessage(AjaxMessageType.Execute, null, execute);
            var sockets = session == null ? allSockets() : socketsOf(session);
            foreach (var socket in sockets)
                send(socket, message);
            if (sockets.Count > 0)
                return true;
            if (session == null)
                return false;
            session.Execute(execute);
            return true;
        }

        public void SendStyle(OzGPC gpc, string json)
        {
            var message = new AjaxMessage(AjaxMessageType.Style, gpc.ID, json);
            foreach (var socket in allSockets())
                send(socket, message);
        }
    }
}
