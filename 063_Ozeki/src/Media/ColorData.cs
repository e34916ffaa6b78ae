namespace Ozeki.Media
{
    /// <summary>
    /// This class is a wrapper for ColorData
    /// </summary>
    public class ColorData
    {
        /// <summary>
        /// Dilation.
        /// </summary>
        public bool Dilation { get; set; }
        /// <summary>
        /// Erosion.
        /// </summary>
        public bool Erosion { get; set; }
        /// <summary>
        /// Threshold.
        /// </summary>
        public int Threshold { get; set; }
        /// <summary>
        /// RedMax.
        /// </summary>
        public int RedMax { get; set; }
        /// <summary>
        /// RedMin.
        /// </summary>
        public int RedMin { get; set; }
        /// <summary>
        /// BlueMax.
        /// </summary>
        public int BlueMax { get; set; }
        /// <summary>
        /// BlueMin.
        /// </summary>
        public int BlueMin { get; set; }
        /// <summary>
        /// GreenMax.
        /// </summary>
        public int GreenMax { get; set; }
        /// <summary>
        /// GreenMin.
        /// </summary>
        public int GreenMin { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ColorData"/>class.
        /// </summary>
        public ColorData()
        {
            // Defaults keep only pixels with red between 252 and 255 and any green or blue, with a
            // grey threshold of 40 and both morphology passes on.
            Dilation = true;
            Erosion = true;
            Threshold = 40;
            RedMax = 255;
            RedMin = 252;
            BlueMax = 255;
            BlueMin = 0;
            GreenMax = 255;
            GreenMin = 0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ColorData"/>class.
        /// </summary>
        public ColorData(int redMax, int redMin, int blueMax, int blueMin, int greenMax, int greenMin, int threshold, bool dilation, bool erosion)
        {
            // No range check: values are passed as is into the colour filter's min/max ranges, so
            // min above max matches nothing.
            RedMax = redMax;
            RedMin = redMin;
            BlueMin = blueMin;
            BlueMax = blueMax;
            GreenMin = greenMin;
            GreenMax = greenMax;
            Threshold = threshold;
            Dilation = dilation;
            Erosion = erosion;
        }
    }
}
