/*
 * Flips a bitmap through AForge's Mirror filter along the X axis, the Y axis, or both.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using AForge.Imaging.Filters;
using Ozeki.Media;

namespace Ozeki.Media
{
    public class OzMirror : IFilter
    {
        private AForge.Imaging.Filters.Mirror filter;

        /// <summary>
        /// Both flags false, the constructor defaults, leave the image unchanged.
        /// </summary>
        public bool MirrorX
        {
            get
            {
                return filter.MirrorX;
            }
            set
            {
                filter.MirrorX = value;
            }
        }

        public bool MirrorY
        {
            get
            {
                return filter.MirrorY;
            }
            set
            {
                filter.MirrorY = value;
            }
        }

        public OzMirror(bool mirrorX = false, bool mirrorY = false)
        {
            filter = new Mirror(mirrorX, mirrorY);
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
