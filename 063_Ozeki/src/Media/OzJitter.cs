/*
 * Moves each pixel to a random nearby position through AForge's Jitter filter.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using AForge.Imaging.Filters;
using Ozeki.Media;

namespace Ozeki.Media
{
    public class OzJitter : IFilter
    {
        private AForge.Imaging.Filters.Jitter filter;

        /// <summary>
        /// Largest distance a pixel can move; the constructor default is 5.
        /// </summary>
        public int Radius
        {
            get
            {
                return filter.Radius;
            }
            set
            {
                filter.Radius = value;
            }
        }

        public OzJitter(int radius = 5)
        {
            filter = new Jitter(radius);
        }

        /// <summary>
        /// Output is random, so repeated calls on the same bitmap give different images.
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
