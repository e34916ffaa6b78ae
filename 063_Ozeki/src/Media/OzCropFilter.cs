/*
 * Crops bitmaps to a fixed width and height through BitmapCropper.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Ozeki.Media;

namespace Ozeki.Media
{
    public class OzCropFilter : IFilter
    {
        private BitmapCropper _cropper;

        /// <summary>
        /// A new empty dictionary on every call, so no pixel format is reported as supported.
        /// </summary>
        public Dictionary<PixelFormat, PixelFormat> FormatTranslations
        {
            get
            {
                return new Dictionary<PixelFormat, PixelFormat>();
            }
        }

        public OzCropFilter(int width, int height)
        {
            _cropper = new BitmapCropper(width, height);
        }

        public Bitmap Apply(Bitmap bitmap)
        {
            // Without a cropper the input bitmap itself is returned.
            return _cropper == null ? bitmap : _cropper.CropImage(bitmap);
        }
    }

}
