/*
 * Adapts the WAV stream recorder to IStreamRecorder in the same way as MP3Recorder. The format is
 * copied into a WaveFormat, and the remaining members forward to the inner recorder.
 */
using Ozeki.Media;

namespace Ozeki.OzML.RecordWrapper;

class WavRecorder : IStreamRecorder
{
    private WaveStreamRecorder _innerRecorder;

    public WavRecorder(string file, AudioFormat format)
    {
        _innerRecorder = new WaveStreamRecorder(file, new WaveFormat(format.SampleRate, format.BitRate, format.Channels));
    }

    /// <summary>
    /// Exposes the inner recorder as the audio receiver to connect to the audio source.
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
