/*
 * Data-contract settings for the MJPEG stream server; the two-argument constructor passes the
 * listen port and the forced frame interval to the base class.
 */
using System.Runtime.Serialization;

namespace Ozeki.Media
{
    [DataContract(Name = "OzConf_MJPEGStreamServer", Namespace = "Ozeki.Media")]
    public class OzConf_MJPEGStreamServer : OzConf_MJPEGStreamServerBase
    {
        public OzConf_MJPEGStreamServer()
        { }

        public OzConf_MJPEGStreamServer(int listenOnPort, int forcedFrameInterval)
            : base(listenOnPort, forcedFrameInterval)
        { }
    }
}
