/*
 * Sends video into a MediaSession's video channel. The receive formats come from the video codecs
 * of the session's local media description, each marked with the OzekiFFmpeg encoder prototype.
 * OnDataReceived passes each VideoData to the session's video channel only between Start and Stop.
 * A new instance starts stopped, so frames that arrive before Start are discarded.
 */
using System.Collections.Generic;

namespace Ozeki.Media
{
    internal class IPCameraServerVideoReceiver : VideoReceiver
    {
        private readonly MediaSession _session;
        private readonly List<VideoFormat> _formats;
        private bool _started;

        internal IPCameraServerVideoReceiver(MediaSession session)
        {
            _session = session;
            _formats = new List<VideoFormat>();
            GetSupporterCodecs();
            SetReceiveFormats(_formats.ToArray());
        }

        protected override void OnDataReceived(object sender, VideoData data)
        {
            if (!_started)
            {
                return;
            }
            // The channel is looked up for each frame, so while the session has no video channel,
            // frames are dropped rather than failing.
            var channel = _session.GetMediaChannel(MediaType.Video);
            if (channel == null)
            {
                return;
            }
            channel.SendMediaData(data);
        }

        internal void Start()
        {
            _started = true;
        }
        internal void Stop()
        {
            _started = false;
        }
        private void GetSupporterCodecs()
        {
            foreach (var mch in _session.LocalMediaDescription.MediaChannels)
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
