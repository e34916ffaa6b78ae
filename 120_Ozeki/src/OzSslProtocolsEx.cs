/*
 * Maps each single TLS version between the two enums in both directions. Any other value,
 * including combined flags such as Tls12 | Tls13, becomes OzSslProtocols.Default or
 * SslProtocols.None, and None leaves the choice to the operating system.
 */
using System.Security.Authentication;

namespace Ozeki
{
    /// <summary>
    /// Converts between the form's OzSslProtocols and .NET's SslProtocols.
    /// </summary>
    public static class OzSslProtocolsEx
    {
        public static OzSslProtocols ToOzSslProtocol(SslProtocols p)
        {
            switch (p)
            {
#pragma warning disable SYSLIB0039
                case SslProtocols.Tls: return OzSslProtocols.Tls;
                case SslProtocols.Tls11: return OzSslProtocols.Tls11;
#pragma warning restore SYSLIB0039
                case SslProtocols.Tls12: return OzSslProtocols.Tls12;
                case SslProtocols.Tls13: return OzSslProtocols.Tls13;
                default: return OzSslProtocols.Default;
            }
        }

        public static SslProtocols ToDotNetSslProtocol(OzSslProtocols p)
        {
            switch (p)
            {
#pragma warning disable SYSLIB0039
                case OzSslProtocols.Tls: return SslProtocols.Tls;
                case OzSslProtocols.Tls11: return SslProtocols.Tls11;
#pragma warning restore SYSLIB0039
                case OzSslProtocols.Tls12: return SslProtocols.Tls12;
                case OzSslProtocols.Tls13: return SslProtocols.Tls13;
                default: return SslProtocols.None;
            }
        }
    }
}
