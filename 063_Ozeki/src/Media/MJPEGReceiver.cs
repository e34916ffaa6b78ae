/*
 * Gates decoded frames: OnJPEGReceived wraps a JPEGData as VideoData and sends it through
 * VideoSender only between Start and Stop; otherwise the frame is dropped.
 */
using Ozeki;
using Ozeki.Media;

namespace Ozeki.Media
{
    internal class MJPEGReceiver : VideoSender
    {
        public bool IsRunning { get; private set; }

        public void Start()
        {
            IsRunning = true;
        }

        public void Stop()
        {
            IsRunning = false;
        }

        public void OnJPEGReceived(JPEGData result)
        {
            if (IsRunning)
            {
                VideoData data = new VideoData(result.Format, result.Data, result.TimeStamp);
                SendMediaData(data);
            }
        }
    }
}
