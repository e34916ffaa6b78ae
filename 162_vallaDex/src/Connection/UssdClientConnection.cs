/*
 * Keeps one outbound TCP link to a fixed endpoint and turns its traffic into the base class's
 * events. Connect opens a fresh socket and arms an asynchronous receive. Each completed read
 * raises DataReceived with a copy of the bytes and arms the next read, so the loop runs until the
 * peer closes or an error occurs. Failures anywhere raise ConnectionTerminated and clear Connected
 * through Disconnect.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace vallaDex.Connection
{
    public class UssdClientConnection : UssdConnection
    {
        /// <summary>
        /// Replaced on every Connect, so receive callbacks compare their own socket with this field
        /// to tell the current link from an earlier one.
        /// </summary>
        private Socket _clientSocket;
        private EndPoint _endPoint;
        /// <summary>
        /// Shared by every read; a new array is assigned before each re-armed receive, after the
        /// received bytes have been copied out.
        /// </summary>
        private byte[] _buffer;

        public UssdClientConnection(IPAddress ipAddress, int port)
        {
            _clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _endPoint = new IPEndPoint(ipAddress, port);
            _buffer = new byte[1024];
        }

        public override bool Connect()
        {
            if (Connected)
                return true;

            try
            {
                // A closed socket cannot be opened again, so the old one is closed and a new one
                // is built for each attempt.
                _clientSocket.Close();
                _clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                _clientSocket.Connect(_endPoint);
                // The socket itself is passed as state, so DoReceive knows which link the callback
                // belongs to.
                _clientSocket.BeginReceive(_buffer, 0, _buffer.Length, SocketFlags.None, DoReceive, _clientSocket);
                Connected = true;

                OnConnectionEstablished(new GenericEventArgs<string>
                {
                    Value = _clientSocket.LocalEndPoint.ToString()
                });
            }
            catch (Exception e)
            {
                OnConnectionTerminated(
                    new GenericEventArgs<string>
                    {
                        Value = e.Message
                    }
                );

                Connected = false;
            }

            return Connected;
        }

        private void DoReceive(IAsyncResult ar)
        {
            try
            {
                var socket = (Socket)ar.AsyncState;
                // Zero bytes means the peer shut the connection down in order; any other count is
                // how much of _buffer was filled.
                var len = socket.EndReceive(ar);

                if (len != 0)
                {
                    var data = new byte[len];
                    Array.Copy(_buffer, data, len);

                    OnDataReceived(new GenericEventArgs<byte[]>
                    {
                        Value = data
                    });
                }
                else
                {
                    OnConnectionTerminated(new GenericEventArgs<string>
                    {
                        Value = "Connection closed by remote host"
                    });

                    // A callback from a socket already replaced by a reconnect must not close the
                    // new link.
                    if (socket == _clientSocket)
                        Disconnect();
                    return;
                }


                _buffer = new byte[1024];
                _clientSocket.BeginReceive(_buffer, 0, _buffer.Length, SocketFlags.None, DoReceive, _clientSocket);
            }
            catch (Exception e)
            {
                OnConnectionTerminated(
                    new GenericEventArgs<string>
                    {
                        Value = e.Message
                    }
                );

                if (ar.AsyncState == _clientSocket)
                    Disconnect();
            }
        }

        /// <summary>
        /// After closing, the method returns Connected, which is false by then; a call made while
        /// already disconnected returns true.
        /// </summary>
        public override bool Disconnect()
        {
            if (!Connected)
                return true;

            try
            {
                if (_clientSocket != null)
                    _clientSocket.Close();

                Connected = false;
            }
            catch (Exception)
            {
                Connected = false;
            }

            return Connected;
        }

        public override bool Send(byte[] data)
        {
            try
            {
                // An empty array sends zero bytes and so returns false, as does any exception.
                if (_clientSocket.Send(data, 0, data.Length, SocketFlags.None) > 0)
                    return true;
            }
            catch (Exception ex)
            {
                OnConnectionTerminated(new GenericEventArgs<string>
                {
                    Value = ex.Message
                });

                Disconnect();
            }

            return false;
        }
    }
}
