using Ozeki.Common;

namespace Ozeki.Media
{

    /// <summary>
    /// Rotates or flips the video stream.
    /// </summary>
    public class RotateFlip : RotateFlipBase
    {
        /// <summary>
        /// Creates a new RotateFlip.
        /// </summary>
        public RotateFlip() {}

        /// <summary>
        /// Processes a single image with rotate/flip.
        /// </summary>
        /// <param name="data">The imput video data.</param>
        /// <returns>The output video data.</returns>
        protected override VideoData ProcessWithPosition(VideoData data)
        {
            // The frame is decoded with its own pixel format before the rotation is applied.
            var image = ToImage(data);

            var rotateFlipType = Rotate.ToRotateFlipType();

            image.RotateFlip(rotateFlipType);

            // Rotating by 90 or 270 swaps width and height, so the result is fitted back to the
            // original frame size. This lets the output keep data.Format.
            var bitmapCropper = new BitmapCropper(data.Format.Width, data.Format.Height);

            var copy = new System.Drawing.Bitmap(image);
            byte[] bytes = ImageToByteArray.Convert24(bitmapCropper.FitImage(copy, data.Format.PixelFormat.AsDrawingPixelFormat()));
            copy.Dispose();
            image.Dispose();

            return new VideoData(data.Format, bytes, data.Timestamp);
        }

        private System.Drawing.Image ToImage(VideoData data)
        {
            var bc = new BitmapConverter();
            bc.Init(data.Format.Width, data.Format.Height, data.Format.PixelFormat.AsDrawingPixelFormat());

            return bc.ByteArrayToObject(data.Data);
        }
    }
}
