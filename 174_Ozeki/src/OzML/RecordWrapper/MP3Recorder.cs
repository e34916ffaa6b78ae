/*
 * Adapts the MP3 stream recorder to IStreamRecorder. The audio format's sample rate, bit rate and
 * channel count are copied into the recorder's wave format, and every other member forwards to the
 * inner recorder.
 */
using Ozeki.Media;

namespace Ozeki.OzML.RecordWrapper;

class MP3Recorder : IStreamRecorder
{
    private MP3StreamRecorder _innerRecorder;

    public MP3Recorder(string file, AudioFormat format)
    {
        AudioWaveFormat waveFormat = new AudioWaveFormat(format.SampleRate, format.BitRate, format.Channels); 
        _innerRecorder = new MP3StreamRecorder(file, waveFormat);
    }

    /// <summary>
    /// Returns the inner recorder so it can be connected as the receiver of the audio to record.
    /// </summary>
    public IAudioReceiver GetInnerHandler()
    {
        return _innerRecorder;
    }

    public bool Running
    {
        get { return _innerRecorder.IsStreaming; }
    }
    public void Start()
    {
        _innerRecorder.Start();
    }
    public void Stop()
    {
        _innerRecorder.Stop();
    }
    public void Dispose()
    {
        _innerRecorder.Dispose();
    }
}
