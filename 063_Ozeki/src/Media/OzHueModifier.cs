/*
 * Sets every pixel to one hue through AForge's HueModifier, keeping each pixel's saturation and
 * luminance.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using AForge.Imaging.Filters;
using Ozeki.Media;

namespace Ozeki.Media
{
    public class OzHueModifier : IFilter
    {
        private AForge.Imaging.Filters.HueModifier filter;

        /// <summary>
        /// Hue in degrees, 0 to 359; the constructor default is 200.
        /// </summary>
        public int Hue
        {
            get
            {
                return filter.Hue;
            }
            set
            {
                filter.Hue = value;
            }
        }

        public OzHueModifier(int hue = 200)
        {
            filter = new HueModifier(hue);
        }

        /// <summary>
        /// Returns a new bitmap from AForge.
        /// </summary>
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
