/*
 * Video handler that passes every received frame on unchanged.
 */
namespace Ozeki.Media
{
    public class VideoForwarder: VideoHandler
    {
        public VideoForwarder() : base()
        {

        }

        public override void OnDataReceived(object sender, VideoData data)
        {
            SendData(data);
        }
    }
}
