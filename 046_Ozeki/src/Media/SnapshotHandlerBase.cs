namespace Ozeki.Media
{
    /// <summary>
    /// Class to implement a snapshot handler
    /// </summary>
    public class SnapshotHandlerBase : VideoReceiver
    {
        /// <summary>
        /// Only a reference to the latest uncompressed frame is kept, and each new frame replaces
        /// the previous one.
        /// </summary>
        private VideoData lastVideoData;

        /// <summary>
        /// Default constructor of SnapshotHandlerBase
        /// </summary>
        public SnapshotHandlerBase()
        {
            SetReceiveFormats(new VideoFormat(VideoType.Uncompressed));
        }

        /// <summary>
        /// Method to process received video data and update last video data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        protected override void OnDataReceived(object sender, VideoData data)
        {
            // Encoded frames are ignored, so a snapshot is only ever taken from uncompressed data.
            if (data.Format.CodecType != VideoType.Uncompressed)
            {
                return;
            }
            
            lastVideoData = data;
        }

        /// <summary>
        /// Method to take a snapshot from the last received frame
        /// </summary>
        /// <returns></returns>
        public SnapshotBase TakeSnapshot()
        {
            if (lastVideoData == null)
            {
                // Returns null until the first uncompressed frame has arrived.
                return null;
            }

            // The last frame may be replaced on another thread while this runs, so the snapshot
            // comes from whichever frame was current at that moment.
            return CreateSnapshot(lastVideoData);
        }

        /// <summary>
        /// Virtual method to create a sanpshot from the last data
        /// </summary> 
        /// <param name="data"></param>
        /// <returns></returns>
        protected virtual SnapshotBase CreateSnapshot(VideoData data)
        {
            return new SnapshotBase(data);
        }
    }
}
