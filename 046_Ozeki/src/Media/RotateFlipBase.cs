using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Class to Rotate or Mirror image
    /// </summary>
    public abstract class RotateFlipBase : VideoHandler
    {
        /// <summary>
        /// Rotate calculations, by default is none
        /// </summary>
        public OzRotateFlipType Rotate;

        /// <summary>
        /// VideoFormat of the incoming video
        /// </summary>
        protected VideoFormat Format;
        private bool _isRunning;

        /// <summary>
        /// Default constructor of RotateFlipBase
        /// </summary>
        public RotateFlipBase()
        {
            Rotate = OzRotateFlipType.RotateNoneFlipNone;
            Format = new VideoFormat(VideoType.Uncompressed);
        }

        /// <summary>
        /// Method to start when video should rotate or mirror
        /// </summary>
        public void Start()
        {
            _isRunning = true;
        }

        /// <summary>
        /// Method to stop when video don't need to rotate and/or mirror
        /// </summary>
        public void Stop()
        {
            _isRunning = false;
        }

        /// <summary>
        /// Process of incoming video data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        public override void OnDataReceived(object sender, VideoData data)
        {
            // With no rotation set, frames pass through even while the handler is running.
            if (_isRunning && Rotate != OzRotateFlipType.RotateNoneFlipNone)
            {
                // Format tracks the latest frame size, so subclasses can read the current
                // dimensions in ProcessWithPosition.
                if (data.Format.Height != Format.Height || data.Format.Width != Format.Width)
                {
                    Format = data.Format;
                }

                var output = ProcessWithPosition(data);
                SendData(output);
            }
            else
            {
                SendData(data);
            }
        }

        /// <summary>
        /// Virtual method to process incoming data for rotating and mirroring video data 
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected virtual VideoData ProcessWithPosition(VideoData data)
        {
            return data;
        }
    }
}
