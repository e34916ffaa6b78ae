namespace Ozeki
{
    /// <summary>
    /// Writes CSS pixel lengths, e.g. Format(5) gives "5px".
    /// </summary>
    public static class OzPixel
    {
        public static string Format(int pixels)
        {
            return pixels + "px";
        }
    }
}
