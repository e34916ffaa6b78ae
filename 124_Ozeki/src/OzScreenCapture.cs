/*
 * Captures a screen as a bitmap and passes it to the registered image wrapper, which resizes it
 * into a byte array. Without a wrapper, both capture methods return null.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Ozeki
{
    public class OzScreenCapture
    {
        public static byte[] capture(Screen screenToCapture)
        {
            // The bitmap matches the screen's bounds, and the copy starts at the screen's own
            // origin, so a non-primary monitor is read from its own position on the desktop.
            using (Bitmap bmpScreenshot = new Bitmap(screenToCapture.Bounds.Width, screenToCapture.Bounds.Height, PixelFormat.Format32bppArgb))           // Create a graphics object from the bitmap.
            {
            using (System.Drawing.Graphics gfxScreenshot = System.Drawing.Graphics.FromImage(bmpScreenshot))
            {
            //  Take the screenshot (copy the screen to the screen size graphics object).
            gfxScreenshot.CopyFromScreen(screenToCapture.Bounds.X,
            screenToCapture.Bounds.Y, 0, 0, screenToCapture.Bounds.Size, CopyPixelOperation.SourceCopy);
            }
            // Resize runs inside the using block, so the bitmap is still alive when the wrapper
            // reads it.
            return Resize(bmpScreenshot);
            }
        }

        static byte[] Resize(Bitmap bmpScreenshot)
        {
            if(OzImageWrapper.Instance != null)
            {
                return OzImageWrapper.Instance.ResizeBitmap(bmpScreenshot);
            }
            return null;
        }

        /// <summary>
        /// The screen argument is not used; the native helper always captures in its Screen mode.
        /// </summary>
        public static byte[] captureNative(Screen screenToCapture)
        {
            return Resize(OzNativeScreenCapture.Capture(OzNativeScreenCapture.CaptureMode.Screen));
        }
    }
}
