/*
 * Wraps AudioPlayer as an AudioHandler. Init builds a new inner player on the reader, subscribes
 * to its Stopped, and connects it through a MediaConnector, so its frames reach OnDataReceived and
 * are forwarded with SendData. Start, Stop and Pause delegate under the sync lock and do nothing
 * before Init. Dispose unhooks, disconnects and disposes the inner player.
 */
using Ozeki.Common;

namespace Ozeki.Media;

internal class AudioPlayerWrapper : AudioHandler {

    private MediaConnector connector;
    private object sync;


    //constructors
    public AudioPlayerWrapper(List<AudioFormat>? format)
        : base(format) {
        sync = new object();
        connector = new MediaConnector();
    }
    public AudioPlayerWrapper(List<AudioFormat>? format, AudioConverterType DesiredConverter) : base(format) {
        sync = new object();
        connector = new MediaConnector();

        // Sets the converter type inherited from AudioHandler.
        ConverterType = DesiredConverter;
    }

    //properties
    protected AudioPlayer? InnerAudioPlayer { get; private set; }

    public event EventHandler? Stopped;
    

    public override void OnDataReceived(object sender, AudioData data) {
        SendData(data);
    }

    //Stopped event handling
    private void InnerAudioPlayer_Stopped(object? sender, EventArgs e)
    {
        OnStopped();
    }
    private void OnStopped()
    {
        EventHandler? handler = Stopped;

        if (handler != null)
        {
            handler(this, EventArgs.Empty);
        }
    }

    //Properties
    //Pause status
    public bool IsPaused
    {
        get
        {
            // Before Init there is no inner player, so neither paused nor initialized is reported.
            if (InnerAudioPlayer == null)
            {
                return false;
            }

            return InnerAudioPlayer.IsPaused;
        }
    }
    //Initialization status
    public bool IsInitialized
    {
        get
        {
            if (InnerAudioPlayer == null)
            {
                return false;
            }

            return InnerAudioPlayer.IsInitialized;
        }
    }

    //functions
    //Initialization-->connects 'InnerAudioPlayer' with the AudioPlayerWrapper class
    public void Init(AVReader initAVReader) {
        lock (sync) {
            // Each call creates a fresh player without releasing an earlier one; AVPlayer calls
            // Dispose before Init for that reason.
            InnerAudioPlayer = new AudioPlayer();

            InnerAudioPlayer.Stopped += InnerAudioPlayer_Stopped;

            InnerAudioPlayer.Init(initAVReader);

            connector.Connect(InnerAudioPlayer, this);
        }
    }

    public void Start() {
        lock (sync) {
            if (InnerAudioPlayer == null) {
                return;
            }

            InnerAudioPlayer.Start();
        }
    }

    public void Stop() {
        lock (sync) {
            if (InnerAudioPlayer == null) {
                return;
            }

            InnerAudioPlayer.Stop();
        }
    }

    public void Pause() {
        lock (sync) {
            if (InnerAudioPlayer == null) {
                return;
            }

            InnerAudioPlayer.Pause();
        }
    }

    public void Dispose() {
        // Dispose before Init has nothing to release.
        if (InnerAudioPlayer == null) {
            return;
        }

        InnerAudioPlayer.Stopped -= InnerAudioPlayer_Stopped;

        connector.Disconnect(InnerAudioPlayer, this);
        
        InnerAudioPlayer.Dispose();
    }

    public override AudioFormat GetAudioFormat()
    {
        // Needs Init first; the format comes from the inner player's reader.
        return InnerAudioPlayer.GetAudioFormat();
    }
}
