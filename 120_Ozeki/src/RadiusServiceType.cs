/*
 * Gives each service type its attribute code on a uint base, so a plain cast converts; Unknown
 * takes 0, the value of an unset field.
 */
namespace Ozeki
{
    /// <summary>
    /// Values of the Service-Type attribute (RFC 2865 5.6).
    /// </summary>
    public enum RadiusServiceType : uint
    {
        Unknown = 0,
        Login = 1,
        Framed = 2,
        CallbackLogin = 3,
        CallbackFramed = 4,
        Outbound = 5,
        Administrative = 6,
        NasPrompt = 7,
        AuthenticateOnly = 8,
        CallbackNasPrompt = 9,
        CallCheck = 10,
        CallbackAdministrative = 11
    }
}
