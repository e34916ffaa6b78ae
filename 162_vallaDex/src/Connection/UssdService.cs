/*
 * Front end that builds one client or server connection from the chosen type and forwards Start
 * and Stop to it; Connected reads straight through to that connection.
 */
using System;
using System.Net;

namespace vallaDex.Connection
{
    class UssdService
    {
        private UssdConnection _ussdConnection;

        public event EventHandler MessageReceived;

        public bool Connected
        {
            get { return _ussdConnection.Connected; }
        }

        public UssdService(UssdConnectionType connectionType, IPAddress ipAddress, int port)
        {
            // A value outside the two enum members matches no case and leaves _ussdConnection
            // null.
            switch (connectionType)
            {
                case UssdConnectionType.Client:
                    _ussdConnection = new UssdClientConnection(ipAddress, port);
                    break;
                case UssdConnectionType.Server:
                    _ussdConnection = new UssdServerConnection(port);
                    break;
            }
        }

        public UssdService(UssdConnectionType connectionType, int port)
        {
            switch (connectionType)
            {
                case UssdConnectionType.Client:
                    // Without an IP address only the server form can be built.
                    throw new ArgumentException("You have to provide a target IP address to which the socket must connect to.");
                case UssdConnectionType.Server:
                    _ussdConnection = new UssdServerConnection(port);
                    break;
            }
        }

        public bool Start()
        {
           return _ussdConnection.Connect();
        }

        public bool Stop()
        {
            // On a server that is not running this throws from Disconnect; on a client it returns
            // true.
            return _ussdConnection.Disconnect();
        }

        public void OnMessageReceived(EventArgs e)
        {
            var handler = MessageReceived;
            if (handler != null) handler(this, e);
        }
    }
}
