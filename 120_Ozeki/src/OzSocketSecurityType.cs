namespace Ozeki
{
    /// <summary>
    /// Whether a socket runs in plain text or over SSL/TLS.
    /// </summary>
    public enum OzSocketSecurityType
    {
        Nonsecured,
        Secured
    }
}
