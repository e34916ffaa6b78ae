/*
 * Changes contrast through AForge's ContrastCorrection; the default factor is 20.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using AForge.Imaging.Filters;
using Ozeki.Media;

namespace Ozeki.Media
{
    public class OzContrastCorrection : IFilter
    {
        private AForge.Imaging.Filters.ContrastCorrection filter;

        /// <summary>
        /// Positive values raise contrast and negative values lower it.
        /// </summary>
        public int Factor
        {
            get
            {
                return filter.Factor;
            }
            set
            {
                filter.Factor = value;
            }
        }

        public OzContrastCorrection(int factor = 20)
        {
            filter = new ContrastCorrection(factor);
        }

        /// <summary>
        /// Returns a new bitmap from AForge; the source is left as passed.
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
