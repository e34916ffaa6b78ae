namespace Ozeki
{
    /// <summary>
    /// Values of the Acct-Authentic attribute (RFC 2866 5.6).
    /// </summary>
    public enum RadiusAuthenticationType : uint
    {
        Unknown = 0,
        Radius = 1,
        Local = 2,
        Remote = 3
    }
}
