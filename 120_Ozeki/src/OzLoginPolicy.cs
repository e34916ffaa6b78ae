namespace Ozeki
{
    /// <summary>
    /// What the GUI asks of a visitor before it shows a page.
    /// </summary>
    public enum OzLoginPolicy
    {
        LoginOnly,
        Login_NotRequired_WithDefaultPassword,
        PublicKey
    }
}
