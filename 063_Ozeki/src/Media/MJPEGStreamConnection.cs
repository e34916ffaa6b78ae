using System.Drawing.Imaging;
using System.Linq;
using Ozeki.Media;

namespace Ozeki.Media
{
     /// <summary>
    /// MJPEGStreamConnection represents a MJPEG Client connection retrieved from TCP listener.
    /// </summary>
    public class MJPEGStreamConnection : Ozeki.OzBaseMJPEGStreamConnection
    {
        /// <summary>
        /// Constructor of the MJPEGStreamConnection, it calls the parent constructor
        /// </summary>
        /// <param name="tp">the TCP Listener of the MJPEGStreamer</param>
        /// <param name="boundary">the boundary string of the MJPEGStreamer</param>
        /// <param name="container">the StreamContainer supporting videostreaming</param>
        /// <param name="forcedFrameInterval">the forced frame interval of client, default value is 30</param>
        public MJPEGStreamConnection(Ozeki.OzP_TCPClient tp, string boundary, Ozeki.OzBaseMJPEGStreamContainer container, int forcedFrameInterval = 30)
            : base(tp,boundary,container,forcedFrameInterval)
        {

        }
    }
}
