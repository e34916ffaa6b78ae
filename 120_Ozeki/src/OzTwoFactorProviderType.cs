namespace Ozeki
{
    /// <summary>
    /// The ways a second login factor can be delivered.
    /// </summary>
    public enum OzTwoFactorProviderType
    {
        Authenticator,
        Email,
        PhoneNumber
    }
}
