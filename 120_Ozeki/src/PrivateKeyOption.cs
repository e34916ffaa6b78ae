namespace Ozeki
{
    /// <summary>
    /// Whether a generated certificate carries its private key.
    /// </summary>
    public enum PrivateKeyOption
    {
        Include,
        Exclude
    }
}
