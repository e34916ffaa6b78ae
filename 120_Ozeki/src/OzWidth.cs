namespace Ozeki
{
    /// <summary>
    /// Writes CSS lengths for sizes, e.g. Percent(100) gives "100%", Pixel(300) gives "300px".
    /// </summary>
    public static class OzWidth
    {
        public const string Auto = "auto";

        public static string Percent(int percent)
        {
            return percent + "%";
        }

        public static string Pixel(int pixels)
        {
            return OzPixel.Format(pixels);
        }
    }
}
