/*
 * Holds one async socket operation's state: the socket, a fresh 64000-byte receive buffer, and,
 * for sends, the PDU to report on completion.
 */
using System;

namespace Ozeki
{
    using System.Net.Sockets;

    public class OzP_TCPClient_StateObject
    {
        public const int BufferSize = 64000;

        public Socket Socket { get; set; }

        public byte[] Buffer { get; set; }



        public OzPDU Data { get; set; }

        public OzP_TCPClient_StateObject()
        {
            this.Buffer = new byte[BufferSize];
        }
    }

}
