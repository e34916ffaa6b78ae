namespace Ozeki
{
    /// <summary>
    /// TLS versions an HTTPS client may ask for.
    /// </summary>
    public enum OzSslProtocolVersion
    {
        Default,
        Tls,
        Tls11,
        Tls12,
        Tls13
    }
}
