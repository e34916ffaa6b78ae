namespace Ozeki
{
    /// <summary>
    /// XML namespace names the data contracts of the e-mail server types are written under.
    /// </summary>
    public static class OzNameSpaces
    {
        public const string Ozeki = "Ozeki";
    }
}
