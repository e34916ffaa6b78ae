using Ozeki.Common;

namespace Ozeki.Media;

/// <summary>
/// Class to read video and audio data from a file output player media to audio and video channel
/// </summary>
public class AVPlayer : IMedia, IDisposable {
    
    #region Private fields
    private AVReader _avReader;
    private VideoPlayerWrapper? videoPlayerWrapper;
    private AudioPlayerWrapper? audioPlayerWrapper;

    private int _disposed;
    private ILog logger;
    private bool _audioStopped;
    private bool _videoStopped;

    private object sync;
    private string? filePath;
    
    #endregion

    #region Constructors

    /// <summary>
    /// The file is opened here. With a null filePath neither wrapper is initialized, so Start, Stop
    /// and Pause reach no channel.
    /// </summary>
    public AVPlayer(string? filePath, List<AudioFormat>? formats = null, AudioConverterType DesiredConverter
        = AudioConverterType.AudioConverter_8_K_S16_MONO) {
        logger = LogManager.GetLogger($"Media.AVPlayer.{GetHashCode()}");
        sync = new object();
        this.filePath = filePath;

        videoPlayerWrapper = new VideoPlayerWrapper();
        videoPlayerWrapper.Stopped += videoPlayerWrapper_Stopped;

        audioPlayerWrapper = new AudioPlayerWrapper(formats, DesiredConverter);
        audioPlayerWrapper.Stopped += audioPlayerWrapper_Stopped;
        Initialization();

        LogManager.LogWithCode(logger, 56024, filePath, audioPlayerWrapper.ID, videoPlayerWrapper.ID);
    }

    #endregion

    #region Private functions

    /// <summary>
    /// AudioStopped is always raised. The overall Stopped comes as well when video is not initialized
    /// or has ended.
    /// </summary>
    private void audioPlayerWrapper_Stopped(object? sender, EventArgs e) {
        bool wasStopped = false;

        lock (sync) {
            _audioStopped = true;

            if (!videoPlayerWrapper.IsInitialized || _videoStopped) {
                InternalStop();
                wasStopped = true;
            }
        }

        // Both events are raised outside the lock, the channel event before the overall one.
        OnAudioStopped();

        if (wasStopped) {
            OnStopped();
        }
    }

    /// <summary>
    /// Mirror of the audio handler: the overall stop needs audio not initialized or ended.
    /// </summary>
    private void videoPlayerWrapper_Stopped(object? sender, EventArgs e) {
        bool wasStopped = false;

        lock (sync) {
            _videoStopped = true;

            if (!audioPlayerWrapper.IsInitialized || _audioStopped) {
                InternalStop();
                wasStopped = true;
            }
        }

        OnVideoStopped();

        if (wasStopped) {
            OnStopped();
        }
    }

    /// <summary>
    /// A wrapper is set up only if the file has that stream. Both share one reader, and Dispose
    /// before Init drops any earlier inner player.
    /// </summary>
    private void Initialization() {
        AVReader reader;

        if (filePath != null) {
            reader = new AVReader(filePath);
        } else {
            return;
        }

        if (reader.AudioFormat != null) {
            audioPlayerWrapper.Dispose();
            audioPlayerWrapper.Init(reader);

            LogManager.LogWithCode(logger, 56023, "Audio");
        }

        if (reader.VideoFormat != null) {
            videoPlayerWrapper.Dispose();
            videoPlayerWrapper.Init(reader);

            LogManager.LogWithCode(logger, 56023, "Video");
        }

        // Kept so Dispose and OnStopped can release the reader.
        _avReader = reader;
    }

    /// <summary>
    /// Finalizer path: only logs, touching no managed members.
    /// </summary>
    ~AVPlayer() {
        Dispose(false);
    }

    #endregion

    #region Public functions
    /// <summary>
    /// Video channel
    /// </summary>
    public IVideoSender VideoChannel {
        get { return videoPlayerWrapper; }
    }
    /// <summary>
    /// Audio channel
    /// </summary>
    public IAudioSender AudioChannel {
        get { return audioPlayerWrapper; }
    }
    /// <summary>
    /// Initiates streaming
    /// </summary>
    public void Start() {
        // Goes on if not yet started, or if either channel is paused, which resumes it.
        if (Interlocked.Exchange(ref _isStarted, 1) != 0 &&
            !videoPlayerWrapper.IsPaused && !audioPlayerWrapper.IsPaused) {
            return;
        }

        if (_avReader == null) {
            Initialization();
        }

        if (audioPlayerWrapper.IsInitialized) {
            // Clearing the flag lets the end of this run be tracked again.
            _audioStopped = false;

            audioPlayerWrapper.Start();
        }

        if (videoPlayerWrapper.IsInitialized) {
            _videoStopped = false;

            videoPlayerWrapper.Start();
        }

        LogManager.LogWithCode(logger, 56025);
    }
    /// <summary>
    /// Stops an initiated streaming
    /// </summary>
    public void Stop() {
        // Clears the started flag first; the wrapper stops that follow may raise channel Stopped
        // events at once.
        InternalStop();

        if (audioPlayerWrapper.IsInitialized) {
            audioPlayerWrapper.Stop();
        }

        if (videoPlayerWrapper.IsInitialized) {
            videoPlayerWrapper.Stop();
        }
    }

    private void InternalStop() {
        // Logs only on the move from started to stopped.
        if (Interlocked.Exchange(ref _isStarted, 0) != 1) {
            return;
        }

        LogManager.LogWithCode(logger, 56026);
    }
    /// <summary>
    /// Pauses or resumes an initiated streaming
    /// </summary>
    public void Pause() {
        // Ignored unless started. Resuming goes through Start.
        if (_isStarted != 1) {
            return;
        }

        if (audioPlayerWrapper.IsInitialized) {
            audioPlayerWrapper.Pause();
        }

        if (videoPlayerWrapper.IsInitialized) {
            videoPlayerWrapper.Pause();
        }
    }
    /// <summary>
    /// Release unmanaged resources
    /// </summary>
    public void Dispose() {
        GC.SuppressFinalize(this);
        Dispose(true);
    }

    protected virtual void Dispose(bool disposing) {
        // Exchange makes the body run once even if called again or from the finalizer.
        if (Interlocked.Exchange(ref _disposed, 1) != 0) {
            return;
        }

        LogManager.LogWithCode(logger, 56001);

        if (disposing) {
            // Handlers are removed before disposing each wrapper, so its stop raises no events
            // here.
            videoPlayerWrapper.Stopped -= videoPlayerWrapper_Stopped;
            videoPlayerWrapper.Dispose();

            audioPlayerWrapper.Stopped -= audioPlayerWrapper_Stopped;
            audioPlayerWrapper.Dispose();

            if (_avReader != null) {
                _avReader.Dispose();
            }
        }

        LogManager.LogWithCode(logger, 56002);
    }

    private void OnStopped() {
        // The reader is released before Stopped handlers run. _avReader is cleared, so a later
        // Start opens the file again.
        if (_avReader != null) {
            _avReader.Dispose();
            _avReader = null!;
        }

        EventHandler<EventArgs>? handler = Stopped;

        if (handler != null) {
            handler(this, EventArgs.Empty);
        }
    }

    private void OnAudioStopped() {
        EventHandler<EventArgs>? handler = AudioStopped;

        if (handler != null) {
            handler(this, EventArgs.Empty);
        }
    }

    private void OnVideoStopped() {
        EventHandler<EventArgs>? handler = VideoStopped;

        if (handler != null) {
            handler(this, EventArgs.Empty);
        }
    }

    #endregion

    #region EventHandlers

    /// <summary>
    /// Invoked when streaming ends
    /// </summary>
    public event EventHandler<EventArgs>? Stopped;

    /// <summary>
    /// Invoked when the streaming of the video channel ends
    /// </summary>
    public event EventHandler<EventArgs>? VideoStopped;

    /// <summary>
    /// Invoked when the streaming of the audio channel ends
    /// </summary>
    public event EventHandler<EventArgs>? AudioStopped;

    #endregion EventHandlers

    /// <summary>
    /// 1 while started, 0 otherwise; always changed with Interlocked.Exchange.
    /// </summary>
    private int _isStarted;
}
