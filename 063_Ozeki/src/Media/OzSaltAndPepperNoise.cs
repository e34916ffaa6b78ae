/*
 * Adds salt and pepper noise through AForge's SaltAndPepperNoise.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using AForge.Imaging.Filters;
using Ozeki.Media;

namespace Ozeki.Media
{
    public class OzSaltAndPepperNoise : IFilter
    {
        /// <summary>
        /// The AForge filter is public here, so callers can reach it directly.
        /// </summary>
        public SaltAndPepperNoise filter;

        /// <summary>
        /// Percentage of pixels set to white or black; the constructor default is 10.
        /// </summary>
        public double NoiseAmount
        {
            get
            {
                return filter.NoiseAmount;
            }
            set
            {
                filter.NoiseAmount = value;
            }  
        }

        public OzSaltAndPepperNoise(double Noiseamount = 10)
        {
            filter = new SaltAndPepperNoise(Noiseamount);
        }

        public Bitmap Apply(Bitmap bitmap)
        {
            return filter.Apply(bitmap);
        }

        public Dictionary<PixelFormat, PixelFormat> FormatTranslations
        {
            get { return filter.FormatTranslations; }
        }
    }

}
