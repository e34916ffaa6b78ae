using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Ozeki
{
	/// <summary>
	/// The RSA public key of a certificate in the form station keys are kept in (OzRSAKey.PublicKey):
	/// the DER SubjectPublicKeyInfo, base64 encoded.
	/// </summary>
	public static class OzCertificateRSAKeyExport
	{
		public static string BuildPublicKeyBase64(X509Certificate2 cert)
		{
			using (RSA rsa = cert.GetRSAPublicKey())
			{
				if (rsa == null)
				{
					return "";
				}
				return Convert.ToBase64String(rsa.ExportSubjectPublicKeyInfo());
			}
		}
	}
}
