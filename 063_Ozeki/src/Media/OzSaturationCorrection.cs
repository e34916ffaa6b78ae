/*
 * Changes color saturation through AForge's SaturationCorrection.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using AForge.Imaging.Filters;
using Ozeki.Media;

namespace Ozeki.Media
{
    public class OzSaturationCorrection : IFilter
    {
        private AForge.Imaging.Filters.SaturationCorrection filter;

        /// <summary>
        /// Range is -1 to 1; negative values desaturate, so the default of -0.5 halves saturation.
        /// </summary>
        public float AdjustValue
        {
            get
            {
                return filter.AdjustValue;
            }
            set
            {
                filter.AdjustValue = value;
            }
        }

        public OzSaturationCorrection(float AdjustValue = -0.5f)
        {
            filter = new SaturationCorrection(AdjustValue);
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
