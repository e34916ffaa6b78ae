/*
 * Pairs a video source with the web-forwarding receiver that streams it, held in two public fields
 * set by the constructor.
 */
using Ozeki.Media;

namespace Ozeki
{
    public class OzMJPEGStreamConnection
    {
        public IVideoSender VideoSender;
        public OzMJPEGVideoReceiver_ForwardToWebpage VideoReceiver;

        public OzMJPEGStreamConnection(IVideoSender sender, OzMJPEGVideoReceiver_ForwardToWebpage receiver)
        {
            VideoSender = sender;
            VideoReceiver = receiver;
        }
    }
}
