/*
 * Exposes AForge's BayerFilter, which builds a color image from raw Bayer sensor data. The pattern
 * and demosaicing switch pass straight through to it, and Apply returns a new bitmap from AForge.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using AForge.Imaging.Filters;
using Ozeki.Media;

namespace Ozeki.Media
{
    public class OzBayerFilter : IFilter
    {
        private AForge.Imaging.Filters.BayerFilter filter;

        /// <summary>
        /// Grid of color codes that tells the filter which color each raw pixel position holds.
        /// </summary>
        public int[,] BayernPattern
        {
            get
            {
                return filter.BayerPattern;
            }
            set
            {
                filter.BayerPattern = value;
            }
        }

        /// <summary>
        /// When true, each pixel's missing color components are interpolated from its neighbours.
        /// </summary>
        public bool PerformDemosaicing
        {
            get
            {
                return filter.PerformDemosaicing;
            }
            set
            {
                filter.PerformDemosaicing = value;
            }
        }

        public OzBayerFilter()
        {
            filter = new BayerFilter();
        }

        /// <summary>
        /// Source pixel formats the filter accepts, mapped to the format of the result; AForge
        /// rejects any other format.
        /// </summary>
        public Dictionary<PixelFormat, PixelFormat> FormatTranslations
        {
            get { return filter.FormatTranslations; }
        }

        public Bitmap Apply(Bitmap bitmap)
        {
            return filter.Apply(bitmap);
        }
    }
}
