// OzCertificateChainFromString.cs: Rebuilds the X509 chain from JSON strings

using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Turns a JSON array of PEM strings into one primary certificate plus a collection of further
    /// certificates. StringToX509Chain deserializes the array and hands it to
    /// GetCertInfoFromPemArray, which parses each string with BouncyCastle and converts every
    /// result to an X509Certificate2. Failures are reported through the false return value and
    /// errorMessage rather than by throwing.
    /// </summary>
    public class OzCertificateChainFromString
    {
        /// <summary>
        /// Converts a JSON array of PEM strings into X509 certificates (.NET version).
        /// </summary>
        /// <param name="data">The JSON string to convert - string[].</param>
        /// <param name="Certificate">Out parameter containing the certificate</param>
        /// <param name="AdditionalCertificates">Out parameter containing additional certificates</param>
        /// <param name="errorMessage">Out parameter describing the error if failed</param>
        /// <returns>True, if successful.</returns>
        public static bool StringToX509Chain(string data, out X509Certificate2 Certificate, out X509Certificate2Collection AdditionalCertificates, out string errorMessage)
        {
            errorMessage = string.Empty;
            // Both outputs stay null on any failed path, so callers must check the return value
            // before using them.
            Certificate = null;
            AdditionalCertificates = null;

            try
            {
                string[] certStringArray = OzSerialize.DeserializeJSON<string[]>(data);
                if (certStringArray == null || certStringArray.Length == 0)
                {
                    errorMessage = "Could not parse certificate data: " + CyneTraStrings.GetFrontWithDots(data, 4096);
                    return false;
                }

                GetCertInfoFromPemArray(certStringArray, out Certificate, out AdditionalCertificates);
                // If nothing was parsed as the first certificate, this throws; the catch below
                // turns it into a false result with a message.
                ArgumentNullException.ThrowIfNull(Certificate);
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = "Could not parse certificate. " + ex.Message + ". Data: " + CyneTraStrings.GetFrontWithDots(data, 4096);
            }

            return false;
        }

        private static void GetCertInfoFromPemArray(string[] pemArray, out X509Certificate2? rootCert, out X509Certificate2Collection additionalCerts)
        {
            rootCert = null;
            additionalCerts = new X509Certificate2Collection();

            var parser = new Org.BouncyCastle.X509.X509CertificateParser();

            for (int i = 0; i < pemArray.Length; i++)
            {
                var certBytes = Encoding.UTF8.GetBytes(pemArray[i]);

                // A single string may hold several certificates, and all of them are read in
                // order.
                var parsedAll = parser.ReadCertificates(certBytes).Cast<Org.BouncyCastle.X509.X509Certificate>().ToArray();

                for (int j = 0; j < parsedAll.Length; j++)
                {
                    var currentCert = parsedAll[j];
                    var currentX509Cert = new X509Certificate2(
                        Org.BouncyCastle.Security.DotNetUtilities.ToX509Certificate(currentCert)
                    );

                    // Only the first certificate of the first string becomes rootCert. For
                    // example, ["A", "B C"] gives A as rootCert and B, C as additional. If the
                    // first string yields no certificate, rootCert stays null even when later
                    // strings hold some.
                    if (i == 0 && j == 0)
                    {
                        rootCert = currentX509Cert;
                    }
                    else
                    {
                        additionalCerts.Add(currentX509Cert);
                    }
                }
            }
        }
    }
}
