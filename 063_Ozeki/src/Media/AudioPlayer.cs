/*
 * Runs a timer-driven audio source. Init must come before Start, because it stores the AVReader,
 * creates the cache and sets the frame size from AudioFormat.GetByteSize(). On each tick,
 * GetNextData tops up the cache from the reader and cuts one frame of exactly bufferSize bytes.
 * TimerTick wraps that frame as AudioData with the tick's system time and sends it. A null frame
 * stops the timer and raises Stopped once. A null frame comes from end of data, disposal, or an
 * exception swallowed during the read.
 */
using System.IO;

namespace Ozeki.Media;

internal class AudioPlayer : TimerBasedMediaHandler, IMedia {

    #region Fields
   
    private AVReader avReader;

    /// <summary>
    /// Holds bytes read ahead from the reader; its Position marks the first byte not yet sent.
    /// </summary>
    private MemoryStream cache;
    /// <summary>
    /// Frame size in bytes; every frame sent has exactly this length.
    /// </summary>
    private int bufferSize;

    /// <summary>
    /// Set to 1 while running. The atomic exchanges make exactly one caller win each transition, so
    /// Stopped is raised once per run.
    /// </summary>
    private int isStarted;
    private int disposed;
    
    #endregion

    #region Properties

    public bool IsPaused { get; private set; }
    public bool IsInitialized { get; private set; }

    #endregion
    
    #region EventHandlers

    public event EventHandler<EventArgs>? Stopped;

    #endregion

    #region Functions

    public override AudioFormat GetAudioFormat()
    {
        return avReader.AudioFormat;
    }

    public VideoFormat GetVideoFormat()
    {
        return avReader.VideoFormat;
    }

    public void Init(AVReader aVReader)
    {
        avReader = aVReader;

        IsPaused = false;
        IsInitialized = true;

        cache = new MemoryStream();
        bufferSize = avReader.AudioFormat.GetByteSize();
    }

    protected override void TimerTick(uint systemTime)
    {
        byte[]? pcmData = null;
        bool ShouldStop = false;

        // The read and the stop decision share Sync, so a concurrent Stop cannot interleave with
        // them; OnStopped runs after the lock is released.
        lock (Sync)
        {
            try
            {
                pcmData = GetNextData();
            }
            catch{}

            if (pcmData == null)
            {
                ShouldStop = InternalStop();
            }
        }

        if (ShouldStop)
        {
            OnStopped();
            return;
        }

        if (pcmData == null)
        {
            return;
        }

        AudioData data = new AudioData(avReader.AudioFormat, pcmData, systemTime);

        SendMediaData(data);
    }

    public void Start()
    {
        // Returns early only when already running and not paused. A paused player keeps isStarted
        // at 1, so Start resumes it by restarting the timer.
        if (Interlocked.Exchange(ref isStarted, 1) != 0 && !IsPaused)
        {
            return;
        }

        IsPaused = false;
        startTimer();
    }

    public void Pause()
    {
        // Pause does not toggle: pausing again stays paused, and only Start resumes; before Start
        // it just clears IsPaused.
        if (isStarted != 1)
        {
            IsPaused = false;
            return;
        }

        IsPaused = true;
        stopTimer();
    }
    
    public void Stop()
    {
        bool ShouldStop;

        lock (Sync)
        {
            ShouldStop = InternalStop();
        }

        if (ShouldStop)
        {
            OnStopped();
        }
    }

    private bool InternalStop()
    {
        // Only the call that flips isStarted from 1 to 0 returns true, so the tick and Stop cannot
        // both raise Stopped.
        if (Interlocked.Exchange(ref isStarted, 0) != 1)
        {
            return false;
        }

        stopTimer();
        
        return true;
    }
    
    protected override void Dispose(bool disposing)
    {
        // The disposed flag is set before Stop, so any later GetNextData returns null.
        if (Interlocked.Exchange(ref disposed, 1) != 0)
        {
            return;
        }

        Stop();

        base.Dispose(disposing);
    }

    private byte[]? GetNextData()
    {
        lock (Sync)
        {
            if (disposed == 1)
            {
                return null;
            }

            // Compacts the cache past 5,000,000 bytes by moving the unread tail into a fresh
            // stream at position 0. For example, length 5,000,100 at position 5,000,000 keeps 100
            // bytes.
            if (cache.Length > 5000000)
            {
                long LeftDataSize = cache.Length - cache.Position;
                var leftData = new byte[LeftDataSize];
                Array.Copy(cache.ToArray(), cache.Position, leftData, 0, LeftDataSize);
                
                cache.Dispose();

                cache = new MemoryStream();
                cache.Write(leftData, 0, leftData.Length);
                cache.Position = 0;
            }
            
            // Remembered because appending below moves Position to the end.
            long offset = cache.Position;

            if (cache.Length - cache.Position < bufferSize)
            {
                int TotalSize = 0;

                cache.Seek(0, SeekOrigin.End);

                // After each write, Position sits at the end, so the condition reduces to
                // TotalSize < bufferSize and at least one full frame of new bytes is appended
                // whatever is left over. For example, with bufferSize 320, 100 leftover bytes and
                // 160-byte chunks, two chunks are read and 420 bytes are then unread.
                while (cache.Length - cache.Position + TotalSize < bufferSize)
                {
                    var data = avReader.GetNextAudioData();
                    
                    if (data == null)
                    {
                        // End of data mid-fill sends no partial frame; bytes already appended stay
                        // in the cache.
                        return null;
                    }
                    
                    cache.Write(data, 0, data.Length);

                    TotalSize += data.Length;
                }
            }

            // Rewinds to the first unsent byte so the frame starts there; Read then advances
            // Position by bufferSize.
            cache.Position = offset;

            byte[]? readData = new byte[bufferSize];
            cache.Read(readData, 0, bufferSize);

            return readData;
        }
    }

    private void OnStopped()
    {
        EventHandler<EventArgs>? handler = Stopped;

        if (handler != null)
        {
            handler(this, EventArgs.Empty);
        }
    }
    #endregion
}
