/*
 * Applies gamma correction through AForge's GammaCorrection. A gamma can be given to the
 * constructor; without one, AForge's default is used.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using AForge.Imaging.Filters;
using Ozeki.Media;

namespace Ozeki.Media
{
    public class OzGammaCorrection : IFilter
    {
        private AForge.Imaging.Filters.GammaCorrection filter;

        /// <summary>
        /// Changing Gamma rebuilds AForge's lookup table for later Apply calls.
        /// </summary>
        public double Gamma
        {
            get
            {
                return filter.Gamma;
            }

            set
            {
                filter.Gamma = value;
            }
        }

        public OzGammaCorrection(double gamma)
        {
            filter = new GammaCorrection(gamma);
        }

        public OzGammaCorrection()
        {
            filter = new AForge.Imaging.Filters.GammaCorrection();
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
