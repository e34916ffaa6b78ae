namespace Ozeki
{
    /// <summary>
    /// Gradiens szín
    /// </summary>
    public class OzGradientColor
    {
        
        /// <summary>
        /// Szín
        /// </summary>
        public OzColor Color { get; private set; }
        /// <summary>
        /// Százalék
        /// </summary>
        public int Percent { get; private set; }

        /// <summary>
        /// Gradiens szín példányosítása.
        /// </summary>
        /// <param name="color">Szín</param>
        /// <param name="percent">Százalék</param>
        public OzGradientColor(OzColor color, int percent)
        {
            // The percent is stored as given, with no range check, and is written into the
            // gradient text unchanged.
            Color = color;
            Percent = percent;
        }

    }
}
