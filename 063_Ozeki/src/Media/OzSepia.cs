/*
 * Gives a bitmap a sepia tone through AForge's Sepia filter, which has no parameters.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using AForge.Imaging.Filters;
using Ozeki.Media;

namespace Ozeki.Media
{
    public class OzSepia : IFilter
    {
        private AForge.Imaging.Filters.Sepia filter;

        public OzSepia()
        {
            filter = new Sepia();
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
