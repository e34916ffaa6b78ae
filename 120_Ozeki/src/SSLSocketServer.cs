/*
 * Plays the server side of an SSL handshake over the tester's network stream, presenting a
 * self-signed certificate for the fixed common name below. The certificate is created on first use
 * and reused for later handshakes of the same instance; Authenticate wraps the stream and runs the
 * handshake.
 */
using System;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Ozeki
{
    /// <summary>
    /// The server side of the SSL tester: authenticates with a self-signed certificate made for
    /// the name the tester client expects.
    /// </summary>
    public class SSLSocketServer : SslBase
    {
        private static readonly string ServerNameOnServerCertificate = "sslsocketserver.ozekisecuritytester";
        private static readonly OzLogSource Server = OzLogSource.Create("SslServer");
        private X509Certificate2 _certificate;

        public SSLSocketServer()
        {
            Stream = new OzNetworkStream("Tester server");
        }

        private X509Certificate2 certificate
        {
            get
            {
                if (_certificate != null)
                    return _certificate;
                using (RSA rsa = RSA.Create(2048))
                {
                    var request = new CertificateRequest("CN=" + ServerNameOnServerCertificate, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    // Validity starts one day back so a peer with a slightly slow clock still
                    // accepts it; the export and reload give a certificate whose private key no
                    // longer depends on the disposed rsa object, in a form SslStream can use as a
                    // server.
                    using (var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
                        _certificate = X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
                }
                return _certificate;
            }
        }

        public override void Authenticate()
        {
            // With leaveInnerStreamOpen false, closing SslStream also closes Stream.
            SslStream = new SslStream(Stream, false);
            try
            {
                // No client certificate is requested and revocation is not checked.
                SslStream.AuthenticateAsServer(certificate, false, false);
                OzLogger.Log(Server, LogLevel.Debug, "SSL server authenticated");
            }
            catch (AuthenticationException e)
            {
                OzLogger.Log(Server, LogLevel.Debug, String.Format("Exception: {0}", e.Message));
                if (e.InnerException != null)
                    OzLogger.Log(Server, LogLevel.Debug, String.Format("Inner exception: {0}", e.InnerException.Message));
                OzLogger.Log(Server, LogLevel.Debug, "SSL authentication failed - closing the connection.");
                // Only authentication failures are logged and close the connection here; the bare
                // throw keeps the original stack for the caller.
                SslStream.Close();
                throw;
            }
        }
    }
}
