/*
 * Listens on a port on all local IPv4 addresses, accepts a single client on a background thread
 * and logs what that client sends to the console. Connect binds and starts the listener thread.
 * Listen blocks in Accept and then starts the asynchronous read loop in DoReceive, which re-arms
 * itself after each read. Here Connected means listening, not that a client is attached.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace vallaDex.Connection
{
    internal class UssdServerConnection : UssdConnection
    {
        private Socket _serverSocket;
        private Socket _clientSocket;
        private Thread _listenerThread;
        private byte[] _buffer;
        private EndPoint _endPoint;

        public UssdServerConnection(int port)
        {
            _serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _endPoint = new IPEndPoint(IPAddress.Any, port);
            _buffer = new byte[1024];
        }

        public override bool Connect()
        {
            // Unlike the client, a second Connect is refused with an exception rather than treated
            // as success.
            if (Connected)
                throw new InvalidOperationException("Server already connected.");

            try
            {
                _serverSocket.Close();
                _serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                _serverSocket.Bind(_endPoint);
                // A backlog of one matches Listen, which accepts a single client.
                _serverSocket.Listen(1);

                _listenerThread = new Thread(Listen);
                _listenerThread.Start();
                // Set once the thread has been started, so Connected is true even though no client
                // has been accepted yet.
                Connected = true;
            }
            catch (Exception)
            {
                Connected = false;
            }

            return Connected;
        }

        /// <summary>
        /// Runs on its own thread and blocks in Accept until a client arrives. Disconnect before
        /// then closes the socket, and the thread ends.
        /// </summary>
        public void Listen()
        {
            try
            {
                _clientSocket = _serverSocket.Accept();
            }
            catch (SocketException)
            {
                return;
            }
            catch (ObjectDisposedException)
            {
                return;
            }

            // Accept runs once per Connect, so only this one client is read from.
            _clientSocket.BeginReceive(_buffer, 0, _buffer.Length, SocketFlags.None, DoReceive, _clientSocket);
        }

        private void DoReceive(IAsyncResult ar)
        {
            try
            {
                var len = _clientSocket.EndReceive(ar);

                if (len != 0)
                {
                    // Decodes _buffer as ASCII and strips CR and LF from both ends before logging.
                    string message = System.Text.Encoding.ASCII.GetString(_buffer).Trim('\n', '\r');
                    Console.WriteLine("Received message: {0}", message);
                }
                else
                {
                    // A zero-length read means the client closed its side; the server then stops
                    // listening as well.
                    Disconnect();
                    return;
                }

                _buffer = new byte[1024];
                _clientSocket.BeginReceive(_buffer, 0, _buffer.Length, SocketFlags.None, DoReceive, _clientSocket);
            }
            catch (Exception)
            {
                // A server stopped while its client was connected is already disconnected.
                if (Connected)
                    Disconnect();
            }
        }

        /// <summary>
        /// Throws when not connected, so Stop on a server that was never started fails; the
        /// terminated event carries args with no Value set.
        /// </summary>
        public override bool Disconnect()
        {
            if (!Connected)
                throw new InvalidOperationException("Server already Disconnected.");

            try
            {
                if (_serverSocket != null)
                    _serverSocket.Close();

                Connected = false;
            }
            catch (Exception)
            {
                Connected = false;
            }

            OnConnectionTerminated(new GenericEventArgs<string>());

            return Connected;
        }

        public override bool Send(byte[] data)
        {
            // The server side only receives, so sending is not offered.
            throw new NotSupportedException();
        }
    }
}
