/*
 * Puts an SslStream between the layers of a protocol stack. Bytes from below are pushed into an
 * OzNetworkStream that feeds the SslStream, and whatever SslStream writes goes to the layer below
 * through stream_OnWrite. Decrypted data is read on a background loop and passed up with
 * CallOnDataReceived. PerformConnect starts the handshake on a worker task and reports Connecting,
 * and authenticate then sets Connected or Disconnected. In passthrough mode data flows unchanged
 * until DisableSimplePassthroughOnNextInput arms a switch, and the next input from below then
 * starts TLS.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Ozeki
{
    /// <summary>
    /// SSL/TLS layer of a protocol stack: encrypts what the layer above sends and decrypts what
    /// the layer below receives. An OzConf_P_SSLServer configuration makes it the server side,
    /// an OzConf_P_SSLClient one the client side. The remote party's certificate is checked as
    /// the configuration's RemotePartyValidation says.
    /// </summary>
    [OzA_NiceTypeName("SSL")]
    [System.Runtime.Serialization.DataContract(Name = "OzP_SSL", Namespace = "Ozeki")]
    public class OzP_SSL : OzP
    {
        /// <summary>
        /// Bridge between the layer below and the SslStream; a new one is made for every handshake.
        /// </summary>
        private OzNetworkStream _stream;
        /// <summary>
        /// Null when no TLS session is active. readLoop compares it with its own copy to tell its
        /// session from a newer one.
        /// </summary>
        private SslStream _ssl;
        /// <summary>
        /// True while data passes unencrypted in both directions.
        /// </summary>
        private bool _passthrough;
        /// <summary>
        /// Armed by the upper layer and consumed by the next data from below.
        /// </summary>
        private bool _tlsOnNextInput;

        /// <summary>
        /// Asked about every remote certificate with the layer's own verdict in AcceptCertificate;
        /// the handler's AcceptCertificate decides (e.g. a link that pins peers by other means).
        /// </summary>
        public event EventHandler<OzCertValidationArgs> OnValidateCert;

        /// <summary>
        /// The remote party sent a certificate other than the one seen last.
        /// </summary>
        public event EventHandler<OzEventArgs<X509Certificate2>> OnCertificateChange;

        public OzP_SSL() : base("P:SSL")
        {
        }

        public OzP_SSL(OzConf_P conf) : base(conf, "P:SSL (" + conf.Name + ")")
        {
        }

        public static OzConf_P_SSLServer CreateServerConfig(X509Certificate2 cert)
        {
            return new OzConf_P_SSLServer("SSL server", cert);
        }

        public static OzConf_P_SSLClient CreateClientConfig(X509Certificate2 cert, string targetHost)
        {
            return new OzConf_P_SSLClient("SSL client", cert, targetHost);
        }

        private OzConf_P_SSL sslConfig
        {
            get { return Config as OzConf_P_SSL; }
        }

        public override bool IsSupportedConfig(OzConf_P account)
        {
            return account is OzConf_P_SSL;
        }

        protected override bool IsConfigRequiredForConnection()
        {
            return true;
        }

        /// <summary>
        /// With EnableSimplePassthrough (STARTTLS) the data passes in plain text until the upper
        /// layer calls DisableSimplePassthroughOnNextInput; the TLS handshake then starts with the
        /// next data from the other side.
        /// </summary>
        public void DisableSimplePassthroughOnNextInput()
        {
            // Only arms the switch; _passthrough stays true, so anything the upper layer sends
            // before the other side answers still goes out in plain text.
            _tlsOnNextInput = true;
        }

        protected override OzConnectionState PerformConnect()
        {
            // The layer over a listening server is the template forked for each accepted client:
            // it has no peer to shake hands with.
            if (LayerBelowToTheBottom.IsListenerHost)
                return OzConnectionState.Connected;
            // Drops any earlier session so that a reconnect always starts a new handshake.
            closeSsl();
            _tlsOnNextInput = false;
            // Without an SSL config, passthrough is off and TLS starts at once.
            _passthrough = sslConfig != null && sslConfig.EnableSimplePassthrough;
            if (_passthrough)
                return OzConnectionState.Connected;
            startSsl();
            // authenticate sets Connected later, when the handshake ends.
            return OzConnectionState.Connecting;
        }

        private void startSsl()
        {
            // The stream is created before SslStream is built on it, because the handshake writes
            // through OnWrite.
            _stream = new OzNetworkStream(Name);
            _stream.OnWrite += stream_OnWrite;
            // leaveInnerStreamOpen is false, so disposing _ssl also disposes _stream.
            _ssl = new SslStream(_stream, false, validateRemoteCertificate);
            // The handshake blocks until the peer's bytes arrive through _stream.Receive, so it
            // runs off the caller's thread.
            Task.Run(authenticate);
        }

        private void authenticate()
        {
            var conf = sslConfig;
            try
            {
                // The config type picks the side: a client config makes this layer the client, and
                // any other config the server.
                if (conf is OzConf_P_SSLClient client)
                {
                    var certs = new X509CertificateCollection();
                    X509Certificate2 own = ownCertificate(conf, false);
                    if (own != null)
                        certs.Add(own);
                    // A null target host becomes empty, and the last argument turns off revocation
                    // checking.
                    _ssl.AuthenticateAsClient(client.TargetHost ?? "", certs, conf.SslProtocolVersion, false);
                }
                else
                {
                    // The server side is never without a certificate, because ownCertificate
                    // creates one when none is configured.
                    _ssl.AuthenticateAsServer(ownCertificate(conf, true), false, conf.SslProtocolVersion, false);
                }
            }
            catch (Exception e)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "SSL handshake failed. " + e.Message);
                // A failed handshake ends the connection, and the read loop is not started.
                SetConnectionState(OzConnectionState.Disconnected, "SSL handshake failed. " + e.Message);
                return;
            }

            // The certificate change event fires only after a successful handshake.
            reportRemoteCertificate(conf);
            SetConnectionState(OzConnectionState.Connected);
            Task.Run(readLoop);
        }

        /// <summary>
        /// The configured certificate, else the uploaded file; a server without either gets a
        /// self-signed one.
        /// </summary>
        private static X509Certificate2 ownCertificate(OzConf_P_SSL conf, bool server)
        {
            // Sources are tried in order: the configured certificate, then the PKCS#12 file at
            // CertificatePath, then, for a server only, a new self-signed one. The result is
            // stored back in conf, so later handshakes reuse it.
            if (conf.Certificate != null)
                return conf.Certificate;
            if (!string.IsNullOrEmpty(conf.CertificatePath) && File.Exists(conf.CertificatePath))
            {
                conf.Certificate = X509CertificateLoader.LoadPkcs12FromFile(conf.CertificatePath, conf.CertificatePassword);
                return conf.Certificate;
            }
            if (!server)
                return null;
            // 2048-bit RSA and SHA-256, with subject CN=<machine name>. The certificate is valid
            // from a day before now, so a peer whose clock runs slightly behind still accepts it,
            // until five years after now.
            using (RSA rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=" + Environment.MachineName, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                // The certificate is exported and reloaded as PFX so that it keeps its private key
                // after rsa is disposed; the server side of SslStream needs that key.
                using (var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5)))
                    conf.Certificate = X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
            }
            return conf.Certificate;
        }

        private bool validateRemoteCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // The layer's own verdict is computed first and passed to the handler, which may
            // overrule it either way.
            bool accept = verifyRemoteCertificate(certificate, errors);
            var handler = OnValidateCert;
            // Without a handler, or when no certificate was sent, the layer's verdict stands.
            if (handler == null || certificate == null)
                return accept;
            var args = new OzCertValidationArgs(certificate, chain, errors, accept);
            handler(this, args);
            return args.AcceptCertificate;
        }

        private bool verifyRemoteCertificate(X509Certificate certificate, SslPolicyErrors errors)
        {
            var conf = sslConfig;
            if (conf == null)
                return false;
            if (certificate == null)
                return conf is OzConf_P_SSLServer;

            // With DoNotAcceptCertChange and a stored thumbprint, a different certificate, such as
            // a renewed one, fails before any other check. The thumbprint comparison ignores case.
            if (conf.DoNotAcceptCertChange && !string.IsNullOrEmpty(conf.ReceivedCertThumbPrint)
                && !string.Equals(new X509Certificate2(certificate).Thumbprint, conf.ReceivedCertThumbPrint, StringComparison.OrdinalIgnoreCase))
                return false;

            switch (conf.RemotePartyValidation)
            {
                case OzSSLValidationEnum.SystemVerified:
                    // SystemVerified accepts a certificate only when the platform reports no
                    // policy errors.
                    return errors == SslPolicyErrors.None;
                case OzSSLValidationEnum.CAVerified:
                    // CAVerified ignores the platform errors; the certificate must match the
                    // configured file or chain up to it.
                    return isSignedByAcceptableCert(conf, certificate);
                default:
                    // Any other setting accepts every certificate.
                    return true;
            }
        }

        private static bool isSignedByAcceptableCert(OzConf_P_SSL conf, X509Certificate certificate)
        {
            // Without an existing acceptable-certificate file, the CA check always fails.
            if (string.IsNullOrEmpty(conf.AcceptableCert) || !File.Exists(conf.AcceptableCert))
                return false;
            var trusted = X509CertificateLoader.LoadPkcs12FromFile(conf.AcceptableCert, null);
            var remote = new X509Certificate2(certificate);
            // A remote certificate that is itself the acceptable one is enough.
            if (remote.Thumbprint == trusted.Thumbprint)
                return true;
            using (var chain = new X509Chain())
            {
                // Only the acceptable certificate serves as a trust root, and revocation is not
                // checked, so the chain builds only if the remote certificate was issued under it.
                chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                chain.ChainPolicy.CustomTrustStore.Add(trusted);
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                return chain.Build(remote);
            }
        }

        private void reportRemoteCertificate(OzConf_P_SSL conf)
        {
            // A peer that sent no certificate raises no change event.
            if (_ssl.RemoteCertificate == null)
                return;
            var remote = new X509Certificate2(_ssl.RemoteCertificate);
            // Compares with the stored thumbprint, ignoring case; this method does not update the
            // stored value.
            if (string.Equals(remote.Thumbprint, conf.ReceivedCertThumbPrint, StringComparison.OrdinalIgnoreCase))
                return;
            OnCertificateChange?.Invoke(this, new OzEventArgs<X509Certificate2>(remote));
        }

        private void readLoop()
        {
            // Keeps its own reference so that, after a reconnect or close, this loop can tell that
            // its session is no longer current.
            var ssl = _ssl;
            byte[] buffer = new byte[16384];
            try
            {
                while (true)
                {
                    int read = ssl.Read(buffer, 0, buffer.Length);
                    // Zero means the peer closed the TLS session.
                    if (read <= 0)
                        break;
                    // Copies the bytes because the buffer is reused on the next read.
                    byte[] data = new byte[read];
                    Buffer.BlockCopy(buffer, 0, data, 0, read);
                    CallOnDataReceived(new OzPDU(data));
                }
            }
            catch (Exception e)
            {
                // Only the current session logs and reports the disconnect. A loop whose session
                // closeSsl replaced or closed exits quietly.
                if (ssl == _ssl)
                    OzLogger.Log(M.LogSource, LogLevel.Debug, "SSL stream closed. " + e.Message);
            }
            if (ssl == _ssl)
                SetConnectionState(OzConnectionState.Disconnected, "SSL stream closed.");
        }

        private void stream_OnWrite(object sender, OzByteArrayArgs e)
        {
            // Handshake and encrypted record bytes from SslStream go straight to the layer below;
            // the send result is discarded.
            SendDataToLayerBelow(new OzPDU(e.Bytes), out _);
        }

        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
        {
            if (_passthrough)
            {
                // In passthrough, data goes up unchanged until the switch is armed.
                if (!_tlsOnNextInput)
                    return PDUReceivedResultType.SendToLayerAbove;
                _passthrough = false;
                _tlsOnNextInput = false;
                // The input that arrives after arming is the first handshake data, so it falls
                // through into the new stream below.
                startSsl();
            }
            if (data is OzPDU pdu && _stream != null)
                _stream.Receive(pdu.Bytes);
            return PDUReceivedResultType.DoNothing;
        }

        protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
        {
            transferReferenceIDorErrorMessage = "";
            if (_passthrough)
                return SendDataToLayerBelow(data, out transferReferenceIDorErrorMessage);
            // Sends made before the handshake completes are rejected, not queued.
            if (_ssl == null || !_ssl.IsAuthenticated)
            {
                transferReferenceIDorErrorMessage = "SSL connection is not established.";
                return OzProcResult.Rejected;
            }
            // A non-PDU value is sent as its UTF-8 text, and null sends zero bytes.
            byte[] bytes = data is OzPDU pdu ? pdu.Bytes : System.Text.Encoding.UTF8.GetBytes(data?.ToString() ?? "");
            try
            {
                // SslStream does not allow concurrent writes, so sends from several threads are
                // serialized here.
                lock (_ssl)
                    _ssl.Write(bytes, 0, bytes.Length);
                return OzProcResult.Successful;
            }
            catch (Exception e)
            {
                transferReferenceIDorErrorMessage = e.Message;
                return OzProcResult.Rejected;
            }
        }

        protected override void PerformDisconnect()
        {
            closeSsl();
        }

        private void closeSsl()
        {
            var ssl = _ssl;
            // Cleared before disposal so that a running readLoop sees its session is no longer
            // current.
            _ssl = null;
            if (_stream != null)
                _stream.OnWrite -= stream_OnWrite;
            // Errors from disposing a broken stream are ignored.
            try { ssl?.Dispose(); } catch { }
            try { _stream?.Dispose(); } catch { }
            _stream = null;
        }

        protected override void DisposeWithoutLock()
        {
            closeSsl();
            base.DisposeWithoutLock();
        }
    }
}
