namespace Ozeki.Media
{
    /// <summary>
    /// Class to send video stream from IP Camera
    /// </summary>
    public class IPCameraVideoSender : VideoHandler
    {
        /// <summary>
        /// Fmtp value from the IP Camera
        /// </summary>
        public string Fmtp { get; set; }

        /// <summary>
        /// Constructor of IPCameraVideoSender
        /// </summary>
        public IPCameraVideoSender()
        {
            // Replaces the uncompressed-only default, so encoded camera codecs are accepted too.
            SetSupportedFormats(GetAllFormats());
        }

        /// <summary>
        /// Method to handle received video from IP Camera
        /// </summary>
        /// <param name="video"></param>
        public void OnVideoReceivedFromCamera(VideoData video)
        {
            // Camera frames and frames from connected senders go out through the same event
            // without any change.
            SendData(video);
        }

        /// <summary>
        /// Method to process video data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        public override void OnDataReceived(object sender, VideoData data)
        {
            // A pure pass-through, so this sender also works as a relay in the middle of a chain.
            SendData(data);
        }
    }
}
