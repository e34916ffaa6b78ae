using System;
using System.IO;

namespace Ozeki.Media
{
    public class ImageHelper
    {
        /// <summary>
        /// BMP stores pixel rows bottom-up, each padded to four bytes, so the last height rows are
        /// taken as 24-bit pixel data without the padding and flipped to top-down order. Any
        /// exception yields an empty string rather than throwing.
        /// </summary>
        public string GetBytes(System.Drawing.Image image)
        {
            try
            {
                byte[] data;
                using (MemoryStream ms = new MemoryStream())
                {
                    image.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                    byte[] imageBytes = ms.ToArray();
                    // Three bytes per pixel. For example, 640x480 gives 921600 bytes.
                    int lenghtPayload = (image.Width * image.Height) * 3;
                    byte[] payload = new byte[lenghtPayload];
                    int rowStride = (image.Width * 3 + 3) & ~3;
                    int startIdx = imageBytes.Length - rowStride * image.Height;
                    for (int r = 0; r < image.Height; ++r)
                    {
                        Array.Copy(imageBytes, startIdx + r * rowStride, payload, r * image.Width * 3, image.Width * 3);
                    }
                    data = FlipData(payload, image.Width, image.Height);
                }
                return Convert.ToBase64String(data);
            }
            catch (Exception)
            { }
            return String.Empty;
        }

        /// <summary>
        /// Output row r is the r-th row counted from the end of the input. Returns null if data is
        /// shorter than height*width*3.
        /// </summary>
        public byte[] FlipData(byte[] data, int width, int height)
        {
            try
            {
                int stride = width * 3;
                byte[] flippedData = new byte[data.Length];
                for (int r = 0; r < height; ++r)
                {
                    Array.Copy(data, data.Length - stride * (r + 1), flippedData, r * stride, stride);
                }
                return flippedData;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
