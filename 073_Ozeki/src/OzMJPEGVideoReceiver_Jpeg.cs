using System.IO;
using Ozeki.Media;

namespace Ozeki
{
    /// <summary>
    /// Forwards MJPEG video to a web page: each received JPEG frame is kept, and the writer thread
    /// sends the last one as the next part of the multipart stream.
    /// </summary>
    public class OzMJPEGVideoReceiver_Jpeg : OzMJPEGVideoReceiver_ForwardToWebpage
    {
        public OzMJPEGVideoReceiver_Jpeg()
        {
            SetReceiveFormats(new VideoFormat(VideoType.MJPEG));
        }

        protected override void CreateDefaultImage()
        {
        }

        protected override void OnDataReceived(object sender, VideoData data)
        {
            if (data.Format.CodecType != VideoType.MJPEG) return;
            _lastValidData = GetArrayCopy(data.Data);
        }

        protected override void WriteImageToOutputStream(MemoryStream stream, Stream outputStream)
        {
            var frame = _lastValidData;
            if (frame == null) return;
            var header = GetHeader(frame.Length);
            stream.Write(header, 0, header.Length);
            stream.Write(frame, 0, frame.Length);
            stream.WriteTo(outputStream);
        }
    }

    /// <summary>
    /// The MJPEG receiver factory the stream filter uses.
    /// </summary>
    public class OzMJPEGVideoReceiverFactory_Jpeg : OzMJPEGVideoReceiverFactory
    {
        public override OzMJPEGVideoReceiver_ForwardToWebpage CreateVideoReceiver()
        {
            return new OzMJPEGVideoReceiver_Jpeg();
        }

        public static void Install()
        {
            SetInstance(new OzMJPEGVideoReceiverFactory_Jpeg());
        }
    }
}
