using Fleck;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace Ozeki;

public class FleckWebSocketServer
{
    private static OzLogSource _logSource = OzLogSource.Create("fleck socket");
    private WebSocketServer _server;

    public event EventHandler<OzEventArgs<IWebSocketConnection>> OnOpen;

    public event EventHandler<OzEventArgs<IWebSocketConnection>> OnClose;

    public event EventHandler<OzWebsocketMessageReceivedArgs> OnMessage;

    public event EventHandler<OzEventArgs<Exception>> OnError;

    public X509Certificate2 Certificate
    {
        get => _server.Certificate;
        set => _server.Certificate = value;
    }

    public FleckWebSocketServer(int port = 8181, OzSocketSecurityType type = OzSocketSecurityType.Secured)
    {
        string uriScheme = string.Empty;
        switch (type)
        {
            case OzSocketSecurityType.Secured:
                uriScheme = "wss://0.0.0.0:";
                break;
            case OzSocketSecurityType.Nonsecured:
                uriScheme = "ws://0.0.0.0:";
                break;
        }

        this._server = new WebSocketServer(uriScheme + port.ToString());
    }

    public string Scheme
    {
        get
        {
            IPAddress defaultIp = OzNetworkInfo.Instance.DefaultIP;
            string uriScheme = "";

            if (this._server.IsSecure)
                uriScheme = "wss://" + defaultIp + ":" + this._server.Port.ToString();
            else
                uriScheme = "ws://" + defaultIp + ":" + this._server.Port.ToString();

            return uriScheme;
        }
    }
    

    public void Start()
    {
        // Fleck calls this handler once per accepted connection, so every socket gets its own
        // closures capturing that socket, and each event can report which connection it concerns.
        this._server.Start(socket =>
        {

            socket.OnOpen = () => CallOnOpen(socket);
            socket.OnClose = () => CallOnClose(socket);
            socket.OnMessage = message =>
            {
                Dictionary<string, string> mess = new Dictionary<string, string>();

                // extract query params from message
                foreach (string item in message.Split("&"))
                {
                    // Only the first '=' splits, so values may themselves contain '='. For
                    // "a=1&b=x=y&a=2&c" the result is a:"1", b:"x=y", c:"", and the later a is
                    // dropped because the first occurrence wins.
                    string key = item.Split("=", 2)[0];
                    string value;

                    if (item.Split("=", 2).Length >= 2)
                        value = item.Split("=", 2)[1];
                    else
                        value = string.Empty;

                    if(!mess.ContainsKey(key))
                        mess.Add(key,value);
                }

                CallOnMessage(socket, mess);
            };
            socket.OnError = exception => CallOnError(exception);
        });
    }

    private void CallOnOpen(IWebSocketConnection connection)
    {
        OnOpen.Raise(this, new OzEventArgs<IWebSocketConnection>(connection));
    }

    private void CallOnClose(IWebSocketConnection connection)
    {
        OnClose.Raise(this, new OzEventArgs<IWebSocketConnection>(connection));
    }

    private void CallOnMessage(IWebSocketConnection socket, Dictionary<string, string> message)
    {
        OnMessage.Raise(this, new OzWebsocketMessageReceivedArgs(socket, message));
    }

    private void CallOnError(Exception e)
    {
        OnError.Raise(this, new OzEventArgs<Exception>(e));
    }
}
