/*
 * Declares how HTTPS certificate bindings are listed, found by endpoint or port, deleted in bulk,
 * and bound to an IP endpoint.
 */
namespace Ozeki;

public interface IOzHttpSSLBindingManager
{
    OzSSLBindingInformation[] ListBindings();

    OzSSLBindingInformation ListBindingByEndpoint(System.Net.IPEndPoint ipPort);

    OzCertificate GetBoundCertByPort(int port);

    void DeleteBindings(params System.Net.IPEndPoint[] ipPorts);

    void BindSslCertToIPPort(System.Security.Cryptography.X509Certificates.X509Certificate2 cert, System.Net.IPEndPoint endPoint);
}
