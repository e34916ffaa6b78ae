/*
 * Pixelates a bitmap through AForge's Pixellate filter, which fills each block of PixelWidth by
 * PixelHeight pixels with its average color.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using AForge.Imaging.Filters;
using Ozeki.Media;

namespace Ozeki.Media
{
    public class OzPixellate : IFilter
    {
        private AForge.Imaging.Filters.Pixellate filter;

        public int PixelHeight
        {
            get
            {
                return filter.PixelHeight;
            }
            set
            {
                filter.PixelHeight = value;
            }
        }

        public int PixelWidth
        {
            get
            {
                return filter.PixelWidth;
            }
            set
            {
                filter.PixelWidth = value;
            }
        }

        /// <summary>
        /// Write-only; sets width and height to the same value at once.
        /// </summary>
        public int PixelSize
        {
            set
            {
                filter.PixelSize = value;
            }
        }

        public OzPixellate()
        {
            filter = new Pixellate();
        }

        /// <summary>
        /// Parameter order is height then width, while AForge takes width then height, so the
        /// arguments are swapped when passed on.
        /// </summary>
        public OzPixellate(int PixelHeight, int PixelWidth)
        {
            filter = new Pixellate(PixelWidth, PixelHeight);
        }

        public OzPixellate(int PixelSize)
        {
            filter = new Pixellate(PixelSize);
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
