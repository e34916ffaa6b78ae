/*
 * Decides whether a server's TLS certificate is accepted by checking the reported SslPolicyErrors
 * against three static Main switches. The switches separately relax the host-name check, the
 * issuer (CA) check and the validity-date check. The method has the
 * RemoteCertificateValidationCallback parameter list, so it receives the errors and chain already
 * built for the handshake and returns true to accept.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace ozDrvO2M2M
{
    public class TrustAllCert
    {
        // Callback used to validate the certificate in an SSL conversation
        public bool OnValidationCallback(
                                        object sender,
                                        X509Certificate cert,
                                        X509Chain chain,
                                        SslPolicyErrors errors)
        {
            // With no policy errors, or with all three switches on, the certificate is accepted
            // before any other test; in the second case even a missing certificate passes.
            if ((errors == SslPolicyErrors.None) || (Main.HttpAcceptInvalidCertCa && Main.HttpAcceptInvalidCertCn && Main.HttpAcceptInvalidCertDate))
            {
                return true;
            }

            // hostname
            if ((errors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0 && !Main.HttpAcceptInvalidCertCn)
            {
                // This is reached only when the Cn switch is off. With that switch on, a name
                // mismatch falls through, so chain problems are still checked below.
                return false;
            }

            // certificate is not available
            if ((errors & SslPolicyErrors.RemoteCertificateNotAvailable) != 0)
            {
                // No single switch tolerates a missing certificate; only the all-switches case
                // above lets it through.
                return false;
            }

            // there's some problem with certificate through check the chain status
            if ((errors & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
            {

                // Every status element must pass, and the first failing one rejects the
                // certificate. Example: a lone UntrustedRoot with the Ca switch on passes the CA
                // test and is masked out of the final test, so the loop ends and true is returned.
                foreach (X509ChainStatus chainsts in chain.ChainStatus)
                {
                    if ((chainsts.Status & (X509ChainStatusFlags.NotTimeNested | X509ChainStatusFlags.NotTimeValid)) != 0 && !Main.HttpAcceptInvalidCertDate)
                    {
                        return false;
                    }
                    // These failures reject the certificate whatever the switches say.
                    if ((chainsts.Status & (X509ChainStatusFlags.Revoked | X509ChainStatusFlags.NotSignatureValid | X509ChainStatusFlags.NotValidForUsage | X509ChainStatusFlags.Cyclic | X509ChainStatusFlags.InvalidExtension | X509ChainStatusFlags.InvalidPolicyConstraints | X509ChainStatusFlags.InvalidBasicConstraints | X509ChainStatusFlags.InvalidNameConstraints | X509ChainStatusFlags.HasNotSupportedNameConstraint | X509ChainStatusFlags.HasNotDefinedNameConstraint | X509ChainStatusFlags.HasNotPermittedNameConstraint | X509ChainStatusFlags.HasExcludedNameConstraint | X509ChainStatusFlags.CtlNotTimeValid | X509ChainStatusFlags.CtlNotSignatureValid | X509ChainStatusFlags.CtlNotValidForUsage | X509ChainStatusFlags.OfflineRevocation | X509ChainStatusFlags.NoIssuanceChainPolicy)) != 0)
                    {
                        return false;
                    }
                    if ((chainsts.Status & (X509ChainStatusFlags.PartialChain | X509ChainStatusFlags.UntrustedRoot)) != 0 && !Main.HttpAcceptInvalidCertCa)
                    {
                        return false;
                    }
                    // Rejects any flag outside the four tolerable ones, so statuses not listed
                    // above, such as RevocationStatusUnknown, also fail. A zero NoError status
                    // passes.
                    if ((chainsts.Status & ~(X509ChainStatusFlags.NotTimeNested | X509ChainStatusFlags.NotTimeValid | X509ChainStatusFlags.PartialChain | X509ChainStatusFlags.UntrustedRoot)) != 0)
                    {
                        return false;
                    }
                }
            }

            // Reached only when every reported problem is one that the switches allow.
            return true;
        }

    }

}
