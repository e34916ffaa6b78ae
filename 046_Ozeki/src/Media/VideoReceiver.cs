namespace Ozeki.Media
{
    /// <summary>
    /// Class to implement receiving video data and connect it with Ozeki Voip SIP SDK
    /// </summary>
    public abstract class VideoReceiver : AbstractMediaReceiver<VideoData, VideoFormat>, IVideoReceiver
    {
        /// <summary>
        /// Constructor for VideoReceiver class
        /// </summary>
        protected VideoReceiver()
        {
            // Receivers accept only uncompressed video unless a subclass calls SetReceiveFormats
            // again.
            SetReceiveFormats(new VideoFormat(VideoType.Uncompressed));
        }

        /// <summary>
        /// Method to show the receiver with which sender its is connected
        /// </summary>
        /// <param name="sender"></param>
        void IVideoReceiver.SenderConnected(IVideoSender sender)
        {
            SenderConnected(sender);
        }

        /// <summary>
        /// Method to show the receiver with which sender its is disconnected
        /// </summary>
        /// <param name="sender"></param>
        void IVideoReceiver.SenderDisconnected(IVideoSender sender)
        {
            SenderDisconnected(sender);
        }

        /// <summary>
        /// Overridable method to implement sender connection behavior in subclasses 
        /// </summary>
        /// <param name="sender"></param>
        protected virtual void SenderConnected(IVideoSender sender)
        {

        }

        /// <summary>
        /// Overridable method to implement sender disconnection behavior in subclasses 
        /// </summary>
        /// <param name="sender"></param>
        protected virtual void SenderDisconnected(IVideoSender sender)
        {

        }

        /// <summary>
        /// Method to return all available video formats 
        /// </summary>
        /// <returns></returns>
        protected VideoFormat[] GetAllFormats()
        {
            // Same codec set as VideoHandler.GetAllFormats, and a new array is built on each call.
            VideoFormat[] defaultFormats =
                new VideoFormat[]
                {
                    new VideoFormat(VideoType.H264),
                    new VideoFormat(VideoType.H263_plus),
                    new VideoFormat(VideoType.H263),
                    new VideoFormat(VideoType.MPEG4)
                };

            return defaultFormats;
        }
    }
}
