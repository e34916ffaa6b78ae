/*
 * Contracts for a WebSocket server, started with a callback taking an IWebSocketConnection, and
 * for a protocol handler that builds handshake bytes, takes raw incoming bytes and encodes text,
 * binary, ping, pong and close frames.
 */
using System.Collections.Generic;
using System.Net.Sockets;

namespace Fleck
{
    public interface IWebSocketServer : System.IDisposable
    {
        void Start(System.Action<IWebSocketConnection> config);
    }

    public interface IWebsocketHandler
    {
        byte[] CreateHandshake(string subProtocol=null);
        void Receive(IEnumerable<byte> data);
        byte[] FrameText(string text);
        byte[] FrameBinary(byte[] bytes);
        byte[] FramePing(byte[] bytes);
        byte[] FramePong(byte[] bytes);
        byte[] FrameClose(int code);
    }
}
