/*
 * Inverts each color channel through AForge's Invert filter.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using AForge.Imaging.Filters;
using Ozeki.Media;

namespace Ozeki.Media
{
    public class OzInvert : IFilter
    {
        private AForge.Imaging.Filters.Invert filter;

        public OzInvert()
        {
            filter = new Invert();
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
