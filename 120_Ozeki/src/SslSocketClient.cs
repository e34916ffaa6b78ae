/*
 * Client-side SSL endpoint that builds its SslStream over its own network stream and performs the
 * client handshake. Certificates without policy errors are accepted outright, and those with
 * errors only if the caller-supplied callback approves them. A failed handshake is logged, the
 * stream is closed and the exception is rethrown.
 */
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Collections;

namespace Ozeki
{
    public class SslSocketClient : SslBase
    {
        public delegate bool ValidateUntrustedCertificate(X509Certificate cert);
        public Func<X509Certificate, bool> UntrustedCertValidationCallback { get; set; }
        private static String ServerNameOnServerCertificate = "sslsocketserver.ozekisecuritytester";
        private static Hashtable certificateErrors = new Hashtable();
        private static OzLogSource Client = OzLogSource.Create("SslClient");
        public SslSocketClient()
        {
            Stream = new OzNetworkStream("Tester client");
            OzLogger.Log(Client, LogLevel.Debug, $"Connecting to SSL server {OzNetworkInfo.Instance.DefaultIP?.ToString()} on port 8080...");
        }
        /// <summary>
        /// Returning false here makes AuthenticateAsClient fail, and with no callback set every
        /// certificate with an error is rejected.
        /// </summary>
        public bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                return UntrustedCertValidationCallback != null && UntrustedCertValidationCallback(certificate);
            }
            return true;
        }

        public override void Authenticate()
        {
            // Passing false means closing the SslStream also closes the inner Stream.
            SslStream = new SslStream(
                Stream,
                false,
                new RemoteCertificateValidationCallback(ValidateServerCertificate),
                null
            );
            // The server name must match the name on the server certificate.
            try
            {
                SslStream.AuthenticateAsClient(ServerNameOnServerCertificate);
                OzLogger.Log(Client, LogLevel.Debug, "SSL client authenticated");
            }
            catch (AuthenticationException e)
            {
                OzLogger.Log(Client, LogLevel.Debug, String.Format("Exception: {0}", e.Message));
                if (e.InnerException != null)
                {
                    OzLogger.Log(Client, LogLevel.Debug, String.Format("Inner exception: {0}", e.InnerException.Message));
                }
                OzLogger.Log(Client, LogLevel.Debug, "SSL authentication failed - closing the connection.");
                // This also closes the inner stream, and the exception then propagates to the
                // caller.
                SslStream.Close();
                throw;
            }
        }
    }
}
