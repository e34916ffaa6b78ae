namespace Ozeki.Media
{
    /// <summary>
    /// Class to send audio stream from IP Camera
    /// </summary>
    public class IPCameraAudioSender : AudioSender
    {
        /// <summary>
        /// Method to get format of audio
        /// </summary>
        /// <returns></returns>
        public override AudioFormat GetAudioFormat()
        {
            // A new default format is returned on every call, and nothing from the camera stream
            // is used for it.
            return new AudioFormat();
        }

        /// <summary>
        /// Method to handle received audio data
        /// </summary>
        /// <param name="audio"></param>
        public void AudioDataReceived(AudioData audio)
        {
            // Audio is forwarded as it is, and no format check or conversion is done.
            SendMediaData(audio);
        }
    }
}
