using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// <para>Captures frames from the remote video stream using <see cref="IVideoSource"/> interface.</para>
    /// <para>Frame captured: <see cref="OnFrameCaptured"></see></para>
    /// </summary>
    public class FrameCapture : FrameCaptureBase
    {

        /// <summary>
        /// Occurs when a snapshot is captured.
        /// </summary>
        ///<example>
        ///<code source="../Ozeki.Media.Selfie/Features/Snapshot.cs" lang="cs">
        /// <![CDATA[
        ///	using System;
        ///	using System.Collections.Generic;
        ///	using System.Drawing;
        ///	using Ozeki.Common;
        ///	
        ///	namespace Ozeki.Media.Selfie.Features
        ///	{
        ///		/// <summary>
        ///		/// Util class to wrap captured frame into a Snapshot.
        ///		/// </summary>
        ///		public class Snapshot
        ///		{
        ///			/// <summary>
        ///			/// Captured Snapshot.
        ///			/// </summary>
        ///			public Image CapturedVideo {get;} 
        ///	
        ///			/// <summary>
        ///			/// Creates a snapshot object.
        ///			/// </summary>
        ///			/// <param name="data">Captured video picture.</param>
        ///			public Snapshot(VideoData data)
        ///			{
        ///				int width = data.Format.Width;
        ///				int height = data.Format.Height;
        ///				CapturedVideo = new Bitmap(width, height, data.Format.Padding, data.Format.PixelFormat, System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(data.Data, 0));
        ///			}
        ///		}
        ///	}
        ///	]]>
        ///	</code>
        ///</example>
        public event EventHandler<Snapshot> OnFrameCaptured;

        /// <summary>
        /// Creates an instance of <see cref="FrameCapture"/> class.
        /// </summary>
        public FrameCapture() : base() { }

        /// <summary>
        /// Converts an <see cref="Image"/> to an array of bytes.
        /// </summary>
        /// <example>
        /// <code language="cs"> <![CDATA[           
        /// public byte[] ConvertToByteArray(Image image)
        /// {
        ///     return Ozeki.Media.FrameCapture.GetBytes(image); 
        /// } ]]>
        /// </code>
        /// </example>
        /// <param name="image">Image to convert to an array.</param>
        /// <returns>Bytes of the image.</returns>
        internal static byte[] GetBytes(Image image)
        {
            // Any failure during the save or copy is swallowed and reported as an empty array,
            // never as an exception.
            try
            {
                byte[] bytes = null;
                using (MemoryStream ms = new MemoryStream())
                {
                    // Saving as BMP writes headers before uncompressed, 4-byte-aligned rows stored
                    // bottom-up, which the lines below depend on.
                    image.Save(ms, ImageFormat.Bmp);
                    byte[] data = ms.ToArray();
                    // Build the BitmapData information
                    BitmapData bmpData = new BitmapData();
                    bmpData.Width = image.Width;
                    bmpData.Height = image.Height;
                    bmpData.PixelFormat = image.PixelFormat;
                    // Bits per pixel sit in bits 8-15 of the PixelFormat value; rounding up to
                    // whole bytes turns 24 bpp into 3 bytes.
                    int pixelSize = ((((int)image.PixelFormat & 0xff00) >> 8) + 7) / 8;
                    // Calculate padding for this image.
                    int linesize = 4 * ((image.Width * pixelSize + 3) / 4);
                    // Example: width 10 at 3 bytes is 30 bytes per row, padded to 32; 5 rows give
                    // 160 bytes.
                    int Size = image.Height * linesize;

                    byte[] retdata = new byte[Size];
                    // Pixel data is taken as the last Size bytes of the file, so it assumes
                    // nothing follows the pixel array.
                    int startIndex = data.Length - Size;
                    Array.Copy(data, startIndex, retdata, 0, retdata.Length);
                    // Flip the data vertically to display it correctly. (Because the image is bottom-up pictured)
                    bytes = FlipData(retdata, image.Width, image.Height, pixelSize);
                }

                return bytes;
            }
            catch
            {
            }

            // Reached only when an exception was caught above.
            return new byte[0];

        }

        /// <summary>
        /// Overrides the base class method to pass the captured frame to the 
        /// main SDK for usage.
        /// </summary>
        /// 
        /// <param name="data"></param>
        protected override void CallOnFrameCaptured(VideoData data)
        {
            // Copying the delegate first stops a handler removed on another thread from causing a
            // null call between the check and the invoke.
            EventHandler<Snapshot> eventHandler = OnFrameCaptured;
            if (eventHandler != null)
            {
                // A new Snapshot is built for each capture and each subscriber gets that same
                // instance.
                eventHandler(this, new Snapshot(data));
            }
        }
    }
}
