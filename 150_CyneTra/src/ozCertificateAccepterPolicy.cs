/*
 * An ICertificatePolicy that accepts a server certificate only when the reported problem code is
 * 0.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace CyneTra
{
	public class ozCertificateAccepterPolicy : ICertificatePolicy
	{
		public bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem)
		{
			return certificateProblem == 0;
		}
	}
}
