/*
 * Rotates the red, green and blue channels through AForge's RotateChannels, so each channel takes
 * another channel's values.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using AForge.Imaging.Filters;
using Ozeki.Media;

namespace Ozeki.Media
{
    public class OzRotateChannels : IFilter
    {
        private AForge.Imaging.Filters.RotateChannels filter;

        public OzRotateChannels()
        {
            filter = new RotateChannels();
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
