// Stand-in for the absent media SDK: the plain audio receiver that hands on, as an event, the audio
// connected to it, in the format it was made for (the media connector converts what it gets to it).
using System;

namespace Ozeki.Media
{
    public class GenericAudioReceiver : AudioReceiver
    {
        public GenericAudioReceiver(AudioFormat format)
        {
            SetReceiveFormats(format);
        }

        public event EventHandler<AudioData> DataReceived;

        protected override void OnDataReceived(object sender, AudioData data)
        {
            DataReceived?.Invoke(this, data);
        }
    }
}
