/*
 * Passes video frames through unchanged. Its supported formats are one VideoFormat per video codec
 * in the session's local media description, each set to the OzekiFFmpeg encoder prototype.
 */
using System.Collections.Generic;

namespace Ozeki.Media
{
    internal class IPCameraServerVideoForwarder : VideoHandler
    {
        private MediaSession _session;
        private List<VideoFormat> _formats;

        public override void OnDataReceived(object sender, VideoData data)
        {
            SendData(data);
        }

        internal IPCameraServerVideoForwarder(MediaSession session)
        {
            _session = session;
            _formats = new List<VideoFormat>();
            // GetSupporterCodecs must run first, because SetSupportedFormats receives an array
            // copy of the list; anything added to _formats later would not be advertised.
            GetSupporterCodecs();
            SetSupportedFormats(_formats.ToArray());
        }

        private void GetSupporterCodecs()
        {
            foreach (MediaChannelDescription mch in _session.LocalMediaDescription.MediaChannels)
            {
                if (mch.MediaType == MediaType.Video)
                {
                    foreach (CodecDescription cd in mch.SupportedCodecs)
                    {
                        VideoFormat format = new VideoFormat(cd.CodecType.ToVideoType());
                        format.EncoderPrototype = OzEncoderPrototype.OzekiFFmpeg;
                        _formats.Add(format);
                    }
                }
            }
        }
    }
}
