namespace CyneTra
{
    /// <summary>
    /// Extension methods on char.
    /// </summary>
    public static class CharExtensions
    {
        /// <summary>
        /// True when c is in the range low..high, both ends included.
        /// </summary>
        public static bool Between(this char c, char low, char high)
        {
            return c >= low && c <= high;
        }
    }
}
