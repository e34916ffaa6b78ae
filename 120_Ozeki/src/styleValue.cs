namespace Ozeki
{
    /// <summary>
    /// Common CSS values for the CSS property setters of the GUI components.
    /// </summary>
    public static class styleValue
    {
        public const string HundredPercent = "100%";
    }
}
