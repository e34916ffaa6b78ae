/*
 * Forwards locally produced audio into a MediaSession's audio channel. The constructor builds the
 * receive formats from the audio codecs in the session's local media description. After Start,
 * OnDataReceived hands each AudioData to the session's audio channel. Data is dropped before
 * Start, after Stop, and while the session has no audio channel.
 */
using System.Collections.Generic;

namespace Ozeki.Media
{
    internal class IPCameraServerAudioReceiver : AudioReceiver
    {
        private readonly MediaSession _session;
        private List<AudioFormat> _formats;
        private bool _started;

        internal IPCameraServerAudioReceiver(MediaSession session)
        {
            _session = session;
            _formats = new List<AudioFormat>();
            // _formats must be filled before SetReceiveFormats receives its array copy, so the
            // accepted formats are fixed at construction.
            GetSupporterCodecs();
            SetReceiveFormats(_formats.ToArray());
        }

        protected override void OnDataReceived(object sender, AudioData data)
        {
            if (!_started)
            {
                return;
            }

            var channel = _session.GetMediaChannel(MediaType.Audio);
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
                if (mch.MediaType == MediaType.Audio)
                {
                    foreach (CodecDescription cd in mch.SupportedCodecs)
                    {
                        var codecType = cd.CodecType;
                        _formats.Add(new AudioFormat(codecType.ToAudioType()));
                    }
                }
            }
        }

    }
}
