/*
 * Builds a tab page holding an SSL client and server wired back to back, each with a
 * copy-and-paste form, plus two chat tabs. Whatever one endpoint sends arrives as received data at
 * the other, and Dispose removes that wiring.
 */
using Ozeki;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace Ozeki
{
    internal class Page_SSL : OzGPC_TabControl
    {
        private SslSocketClient Client;
        private SSLSocketServer Server;
        public Page_SSL()
        {
            Client = new SslSocketClient();
            // Any certificate that fails validation is logged by its hash and then accepted.
            Client.UntrustedCertValidationCallback = (cert)
                =>
            {
                OzLogger.Log(OzLogSource.Create("SSL-Example"), LogLevel.Debug, cert.GetCertHashString());
                return true;
            };
                
            Server = new SSLSocketServer();

            Client.OnSend += Server.OnDataReceived;
            Server.OnSend += Client.OnDataReceived;

            AddTab("SSL Server", new CopyPasteForm(Server));
            AddTab("SSL Client", new CopyPasteForm(Client));
            AddTab("Chat Server", new OzGPC_ChatFormServer());
            AddTab("Chat Client", new OzGPC_ChatFormClient());
        }

        public override void Dispose()
        {
            if (IsDisposed) { return; }
            lock (SYNC)
            {
                // Checked again inside the lock so that concurrent calls unhook the handlers and
                // dispose the base only once.
                if (IsDisposed) { return; }
                if (Client != null)
                {
                    Client.OnSend -= Server.OnDataReceived;
                }
                if (Server != null)
                {
                    Server.OnSend -= Client.OnDataReceived;
                }
                base.Dispose();
            }
        }
    }
}
