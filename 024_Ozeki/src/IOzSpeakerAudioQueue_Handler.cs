namespace Ozeki
{
    /// <summary>
    /// A speaker that plays queued audio files and tells when one has been played (the text to
    /// speech server; the speaker test panel plays a file through it).
    /// </summary>
    public interface IOzSpeakerAudioQueue_Handler
    {
        void QueueAudio(string absolutePath, string toAddress = "");

        event EventHandler<OzEventArgs<string>> OnAudioPlaybackCompleted;
    }
}
