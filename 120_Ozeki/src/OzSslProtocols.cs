namespace Ozeki
{
    /// <summary>
    /// The SSL/TLS versions offered on the SSL form; Default leaves the choice to the system.
    /// </summary>
    public enum OzSslProtocols
    {
        Default,
        Tls,
        Tls11,
        Tls12,
        Tls13
    }
}
