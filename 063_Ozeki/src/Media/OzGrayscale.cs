/*
 * Turns a color bitmap gray but keeps it in an RGB format. It converts to 8-bit grayscale using
 * weighted channel coefficients, then expands the result back to RGB.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using AForge.Imaging.Filters;
using Ozeki.Media;

namespace Ozeki.Media
{
    public class OzGrayscale : IFilter
    {
        private AForge.Imaging.Filters.Grayscale filter;
        private AForge.Imaging.Filters.GrayscaleToRGB otherfilter;

        public double BlueCoefficient
        {
            get
            {
                return filter.BlueCoefficient;
            }
        }

        public double GreenCoefficient
        {
            get
            {
                return filter.GreenCoefficient;
            }
        }

        public double RedCoefficient
        {
            get
            {
                return filter.RedCoefficient;
            }
        }

        /// <summary>
        /// Defaults are the BT.709 luma weights; after construction the coefficients are read-only
        /// here.
        /// </summary>
        public OzGrayscale(double cr = 0.2125, double cg = 0.7154, double cb = 0.0721)
        {
            filter = new Grayscale(cr, cg, cb);
            otherfilter = new GrayscaleToRGB();
        }

        public Bitmap Apply(Bitmap bitmap)
        {
            // The intermediate grayscale image is disposed once the RGB copy exists.
            using (Bitmap gray = filter.Apply(bitmap))
            {
                return otherfilter.Apply(gray);
            }
        }

        /// <summary>
        /// Reports the grayscale step's translations, whose result format is 8-bit grayscale rather
        /// than the RGB format Apply returns.
        /// </summary>
        public Dictionary<PixelFormat, PixelFormat> FormatTranslations
        {
            get { return filter.FormatTranslations; }
        }
    }

}
