using System;

namespace Ozeki.Media
{
    /// <summary>
    /// This class implements the video capture event arguments.
    /// </summary>
    public class VideoCaptureEventArgs : EventArgs
    {
        /// <summary>
        /// Message buffer.
        /// </summary>
        public byte[] SampleData
        {
            // Height rows of Stride bytes; from VideoCaptureDevice it is a copy with the top row
            // first.
            get;
            private set;
        }

        /// <summary>
        /// Pointer to the buffer.
        /// </summary>
        public IntPtr Buffer { get; set; }

        /// <summary>
        /// Width
        /// </summary>
        public int Width
        {
            get;
            private set;
        }

        /// <summary>
        /// Height
        /// </summary>
        public int Height
        {
            get;
            private set;
        }

        /// <summary>
        /// Stride
        /// </summary>
        public int Stride
        {
            // Bytes per row, which can exceed Width times the bytes per pixel.
            get;
            private set;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public VideoCaptureEventArgs()
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="buffer">Pointer to buffer</param>
        /// <param name="data">Data</param>
        /// <param name="width">Pixel width</param>
        /// <param name="height">Pixel height</param>
        /// <param name="stride">Stride</param>
        public VideoCaptureEventArgs(IntPtr buffer, byte[] data, int width, int height, int stride)
        {
            // Values are stored as given; the data array is not copied.
            Buffer = buffer;
            SampleData = data;
            Width = width;
            Height = height;
            Stride = stride;
        }
    }
}
