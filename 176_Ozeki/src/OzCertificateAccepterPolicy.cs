using System.Security.Cryptography.X509Certificates;
using System.Net;

namespace Ozeki
{
  /// <summary>
  /// The OzCertificateAccepterPolicy class is a custom certification policy used with HTTP webrequests.
  /// </summary>
  public class OzCertificateAccepterPolicy : ICertificatePolicy
  {
    /// <summary>
    /// This method is invoked during HTTP requests.
    /// It handles HTTPS connections and accepts only certificates without validation problems.
    /// </summary>
    /// <param name="srvPoint"></param>
    /// <param name="certificate"></param>
    /// <param name="request"></param>
    /// <param name="certificateProblem"></param>
    /// <returns></returns>
    public bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem)
    {
      // Accepts only when the reported problem code is zero, meaning the certificate had no
      // validation problem.
      return certificateProblem == 0;
    }

  }
}
