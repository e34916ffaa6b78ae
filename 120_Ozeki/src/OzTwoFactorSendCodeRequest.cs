namespace Ozeki
{
    /// <summary>
    /// Asks a provider to issue a second-factor code through the given channel to the target the
    /// user typed (an e-mail address or phone number; empty for an authenticator app).
    /// </summary>
    public class OzTwoFactorSendCodeRequest
    {
        public OzTwoFactorProviderType ProviderType { get; set; }
        public string Target { get; set; }
    }
}
