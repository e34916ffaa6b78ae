/*
 * Carries the audio and video encoding types of a stream and their payload type numbers; only this
 * assembly can create instances.
 */
using System;

namespace Ozeki.Camera
{
    public class EncodeEventArgs : EventArgs
    {
        /// <summary>
        /// Omitted arguments give NOAUDIO, NOVIDEO and payload types of 0, so a video-only event
        /// can pass just the video values by name.
        /// </summary>
        internal EncodeEventArgs(AudioTypes audioEncode = AudioTypes.NOAUDIO, VideoTypes videoEncode = VideoTypes.NOVIDEO, int audioPayloadType = 0, int videoPayloadType = 0)
        {
            AudioEncodeType = audioEncode;
            VideoEncodeType = videoEncode;
            AudioPayloadType = audioPayloadType;
            VideoPayloadType = videoPayloadType;
        }

        public int AudioPayloadType { get; private set; }
        public int VideoPayloadType { get; private set; }
        public AudioTypes AudioEncodeType { get; private set; }
        public VideoTypes VideoEncodeType { get; private set; }
    }
}
