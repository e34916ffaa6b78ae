/*
 * Video receiver that accepts raw video and raises MediaDataReceived, with itself as sender, for
 * each frame.
 */
using System;

namespace Ozeki.Media
{
    internal class VideoSource : VideoReceiver
    {
        #region Ctors

        public VideoSource()
        {
            SetReceiveFormats(new VideoFormat(VideoType.RAW));
        }

        #endregion

        #region Events

        public event EventHandler<VideoData> MediaDataReceived;

        #endregion

        #region Methods
        #region Protected
        protected override void OnDataReceived(object sender, VideoData data)
        {
            // The handler is copied first so that an unsubscribe on another thread between the
            // check and the call cannot leave it null.
            var handler = MediaDataReceived;
            if (handler != null)
            {
                handler(this, data);
            }
        }
        #endregion
        #endregion
    }
}
