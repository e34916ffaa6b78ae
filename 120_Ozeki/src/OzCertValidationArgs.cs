/*
 * Event arguments that bundle a certificate, its chain and its SSL policy errors with an
 * AcceptCertificate flag. All fields are public and writable, so a handler can change the decision
 * the arguments carry.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Ozeki;

public class OzCertValidationArgs : EventArgs
{
    public X509Certificate Certificate;
    public X509Chain Chain;
    public SslPolicyErrors SslPolicyErrors;
    public bool AcceptCertificate;

    public OzCertValidationArgs(X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors, bool acceptCertificate)
    {
        Certificate = certificate;
        Chain = chain;
        SslPolicyErrors = sslPolicyErrors;
        AcceptCertificate = acceptCertificate;
    }
}
