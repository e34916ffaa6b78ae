/*
 * Exposes the base streamer's channels as IVideoReceiver. VideoChannel returns the channel named
 * by the empty string, and AddChannel and GetChannel work by name. Every new client stream is an
 * MJPEGVideoStream carrying the given boundary. A lookup yields null when the stored channel is
 * not an MJPEGVideoStream.
 */
using System.Drawing.Imaging;
using Ozeki.Common;
namespace Ozeki.Media
{
    /// <summary>
    /// MJPEGStreamer server class, as camera MJPEG server
    /// </summary>
    [OzA_NiceTypeName("Mjpeg Streamer")]
    public class MJPEGStreamer : OzBaseMJPEGStreamer
    {
        public MJPEGStreamer(OzConf_MJPEGStreamServer conf)
            : base(conf)
        {
        }

        public IVideoReceiver VideoChannel
        {
            get
            {
                return _streamContainer.GetChannel(string.Empty) as MJPEGVideoStream;
            }            
        }

        protected override IOzMJPEGVideoStream CreateNewClientStream(string boundary)
        {
            return new MJPEGVideoStream(2) { Boundary = boundary };
        }

        public IVideoReceiver AddChannel(string name)
        {
            return AddStreamChannel(name) as MJPEGVideoStream;           
        }

        public IVideoReceiver GetChannel(string name)
        {
            return _streamContainer.GetChannel(name) as MJPEGVideoStream;
        }
    }
}
