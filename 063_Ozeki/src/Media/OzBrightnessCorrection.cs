/*
 * Brightens or darkens a bitmap through AForge's BrightnessCorrection, which adds AdjustValue to
 * each color channel. Apply returns the new image from AForge.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using AForge.Imaging.Filters;
using Ozeki.Media;

namespace Ozeki.Media
{
    public class OzBrightnessCorrection : IFilter
    {
        private AForge.Imaging.Filters.BrightnessCorrection filter;

        /// <summary>
        /// AForge accepts values from -255 to 255; 0, the constructor default, leaves the image
        /// unchanged.
        /// </summary>
        public int AdjustValue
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

        public Dictionary<PixelFormat, PixelFormat> FormatTranslations
        {
            get { return filter.FormatTranslations; }
        }

        public OzBrightnessCorrection(int adjustValue = 0)
        {
            filter = new BrightnessCorrection(adjustValue);
        }

        public Bitmap Apply(Bitmap bitmap)
        {
            return filter.Apply(bitmap);
        }
    }

}
