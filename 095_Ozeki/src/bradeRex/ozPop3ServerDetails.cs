using System.Net.Sockets;
using System.Net.Mime;
using Ozeki.Common;

namespace bradeRex 
{
    // Class to store a pop3 servers details.
    // Also holds a set of send strings for a pop3 server.
    // The send strings dictates the order in which user and password will be sent to the server.
    // Some popservers require the password before the user name.
    public class OzPop3ServerDetails {
        private string m_user;
        private string m_pass;
        private string m_server;
        private int m_port;
        private bool m_ssl;
        /// <summary>
        /// The order of entries sets the order in which user and password are sent. SendStrings
        /// returns this same array, so callers can reorder it in place.
        /// </summary>
        string[] m_sendStrings = new string[2] { "user", "pass" }; // Custom send string. Specifies order and data to send to server.

        public string[] SendStrings {
            get { return m_sendStrings; }
        }

        public string User {
            set { m_user = value; }
            get { return m_user; }
        }

        public string Pass {
            set { m_pass = value; }
            get { return m_pass; }
        }

        public string Server {
            set { m_server = value; }
            get { return m_server; }
        }

        public int Port {
            set { m_port = value; }
            get { return m_port; }
        }

        public bool Ssl {
            set { m_ssl = value; }
            get { return m_ssl; }
        }

        // Initializes the server details
        // Parameters:
        // user - pop server user name.
        // pass - pop server password.
        // server - pop server ip or dns name.
        // port - pop server port.
        // ssl - ssl encryption state (true/false).
        public OzPop3ServerDetails(string user, string pass, string server, int port, bool ssl) {
            // Nothing is validated; null strings and any port number are stored as given.
            this.m_user = user;
            this.m_pass = pass;
            this.m_server = server;
            this.m_port = port;
            this.m_ssl = ssl;
        }

        // Initializes the server details without parameters,
        // allowing members to be set manually.
        public OzPop3ServerDetails() {
            this.m_user = null;
            this.m_pass = null;
            this.m_server = null;
            // 110 is the standard unencrypted POP3 port. Setting Ssl to true later does not change
            // it.
            this.m_port = 110;
            this.m_ssl = false;
        }
    }
}
