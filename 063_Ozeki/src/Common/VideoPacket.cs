using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Structure for media library
    /// </summary>
    public struct VideoPacket
    {
        /// <summary>
        /// The height of video packet in pixels
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// The width of video packet in pixels
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// The framerate of video packet in FPS (frames per second)
        /// </summary>
        public double FrameRate { get; set; }

        /// <summary>
        /// This variable points to the location of the data block
        /// </summary>
        public IntPtr DataPtr { get; set; }

        /// <summary>
        /// This variable stores the size of a video packet in bytes
        /// </summary>
        public int DataSize { get; set; }

        /// <summary>
        /// This variable store the timestamp of a video packet 
        /// </summary>
        public double TimeStamp { get; set; }
    }
}
