namespace Ozeki
{
    /// <summary>
    /// Resolves a known colour to its current ARGB value; system colours come from the platform's
    /// defaults.
    /// </summary>
    public static class OzKnownColors
    {
        public static OzColor FromKnownColor(OzKnownColor color)
        {
            return OzColor.FromKnownColor(color);
        }
    }
}
