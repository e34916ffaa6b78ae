/*
 * Wraps a native media multiplexer. Init creates it and sets the container format, the stream init
 * calls add video and/or audio, one of the Open methods picks a file or an in-memory destination,
 * encoded packets are written, and CloseAndWriteTrailer finishes the output before Dispose
 * releases the handle. With virtual output, the native side calls NativeWriteOccured, which copies
 * the bytes and raises OnDataWrittenToVirtual. The _initInProgress flag makes writes and the
 * trailer call refuse to run while a setup call is running. One reset event per stream lets
 * Dispose wait for a running write before it releases the handle. A failed format or stream init
 * disposes the writer.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Ozeki.Common;

namespace Ozeki.Media;

public class OzNativeMediaWriter : IDisposable
{
    private readonly ManualResetEventSlim _canDispose_audio;
    private readonly ManualResetEventSlim _canDispose_video;

    private long _initInProgress = 0;
    protected long _disposed = 0;
    
    /// <summary>
    /// The delegate is held in a field so the callback passed to native code stays referenced, and
    /// is not garbage collected, for as long as the writer lives.
    /// </summary>
    private readonly CommonNativeDelegates.FFMPEGWriteDelegate _nativeWrite;
    private IntPtr _instance;
    private string _format;
    
    private bool _formatInit = false;
    private bool _videoInit = false;
    private bool _audioInit = false;

    public event EventHandler<GenericEventArgs<byte[]>> OnDataWrittenToVirtual;

    /// <summary>
    /// True only once the format is set and at least one stream has been added.
    /// </summary>
    public bool Inited => _formatInit && (_videoInit || _audioInit);

    public bool OutputReady { get; private set; } = false;

    public OzNativeMediaWriter(string format)
    {
        _format = format;
        
        _canDispose_audio = new ManualResetEventSlim();
        _canDispose_video = new ManualResetEventSlim();
        // Both events start set, so Dispose does not block when no write has ever begun.
        _canDispose_audio.Set();
        _canDispose_video.Set();
        
        _nativeWrite = NativeWriteOccured;
    }

    public bool Init()
    {
        Interlocked.Exchange(ref _initInProgress, 1);
        // If creation throws or returns zero, _instance stays zero and Init returns false without
        // calling Dispose.
        NativeExceptions.Try(() => _instance = OzNativeCodecApi.Instance.CreateMediaMultiplexer());

        if (_instance == IntPtr.Zero)
        {
            Interlocked.Exchange(ref _initInProgress, 0);
            return false;
        }

        StatusCode status = StatusCode.FAILED;
        NativeExceptions.Try(() => status = OzNativeCodecApi.Instance.InitMMFormat(_instance, _format));
        if (status != StatusCode.OK)
        {
            Interlocked.Exchange(ref _initInProgress, 0);
            Dispose();
            return false;
        }
        
        Interlocked.Exchange(ref _initInProgress, 0);

        _formatInit = true;
        
        return true;
    }

    public bool InitVideoStream(int width, int height, double framerate, int bitrate, OzNativeCodec codec)
    {
        Interlocked.Exchange(ref _initInProgress, 1);

        StatusCode status = StatusCode.FAILED;
        NativeExceptions.Try(() => status = OzNativeCodecApi.Instance
            .InitMMVideoStream(_instance, width, height, framerate, bitrate, codec));

        Interlocked.Exchange(ref _initInProgress, 0);
        
        if (status == StatusCode.OK)
        {
            _videoInit = true;
            return true;
        }
        else
        {
            Dispose();
            return false;
        }
    }

    /// <summary>
    /// Always returns size, so the native writer sees every byte as consumed, even with no
    /// subscriber or when a handler throws. The copy is made only when someone is subscribed.
    /// </summary>
    protected int NativeWriteOccured(IntPtr obj, IntPtr data, int size)
    {
        try
        {
            var handler = OnDataWrittenToVirtual;
            if (handler == null)
            {
                return size;
            }

            var arr = new byte[size];
            Marshal.Copy(data, arr, 0, size);

            handler(this, new GenericEventArgs<byte[]>(arr));

            return size;
        }
        catch (Exception)
        {
            return size;
        }
    }

    public bool InitAudioStream(int sampleRate, int channels, int bitrate, OzNativeCodec codec)
    {
        Interlocked.Exchange(ref _initInProgress, 1);
        
        StatusCode status = StatusCode.FAILED;
        NativeExceptions.Try(() => status = OzNativeCodecApi.Instance
            .InitMMAudioStream(_instance, sampleRate, channels, bitrate, codec));

        Interlocked.Exchange(ref _initInProgress, 0);
        
        if (status == StatusCode.OK)
        {
            _audioInit = true;
            return true;
        }
        else
        {
            Dispose();
            return false;
        }
    }

    public bool OpenFileOutput(string filePath)
    {
        // Only one output can be opened per writer; a second call returns false. A failed open
        // leaves OutputReady false, so it can be tried again.
        if (OutputReady)
        {
            return false;
        }

        Interlocked.Exchange(ref _initInProgress, 1);
        
        StatusCode status = StatusCode.FAILED;
        NativeExceptions.Try(() => status = OzNativeCodecApi.Instance.OpenFileForMM(_instance, filePath));
        OutputReady = status == StatusCode.OK;
        
        Interlocked.Exchange(ref _initInProgress, 0);
        
        return OutputReady;
    }

    public bool OpenVirtualOuput()
    {
        if (OutputReady)
        {
            return false;
        }

        Interlocked.Exchange(ref _initInProgress, 1);
        
        StatusCode status = StatusCode.FAILED;
        NativeExceptions.Try(() => status = OzNativeCodecApi.Instance.OpenVirtualOutForMM(_instance, _nativeWrite));
        OutputReady = status == StatusCode.OK;
        
        Interlocked.Exchange(ref _initInProgress, 0);
        
        return OutputReady;
    }

    public bool WriteEncodedVideoData(byte[] data, int length, long timestamp)
    {
        // The reset comes before the disposed check, so a Dispose that starts after this point
        // waits for this write to finish. A Dispose that started earlier makes this write return
        // false.
        _canDispose_video.Reset();
        
        // Writes are also refused while Init, a stream init or an Open call is running.
        if (Interlocked.Read(ref _disposed) == 1 || Interlocked.Read(ref _initInProgress) == 1)
        {
            _canDispose_video.Set();
            return false;
        }
        
        StatusCode status = StatusCode.FAILED;
        NativeExceptions.Try(()=> status = OzNativeCodecApi.Instance.MMWriteEncodedVideo(_instance, data, length, timestamp));
        
        _canDispose_video.Set();
        
        return status == StatusCode.OK;
    }

    public bool WriteEncodedAudioData(byte[] data, int length, long timestamp)
    {
        _canDispose_audio.Reset();

        if (Interlocked.Read(ref _disposed) == 1  || Interlocked.Read(ref _initInProgress) == 1)
        {
            _canDispose_audio.Set();
            return false;
        }
        
        StatusCode status = StatusCode.FAILED;
        NativeExceptions.Try(()=> status = OzNativeCodecApi.Instance.MMWriteEncodedAudio(_instance, data, length, timestamp));
        
        _canDispose_audio.Set();
        
        return status == StatusCode.OK;
    }

    public bool CloseAndWriteTrailer()
    {
        // The trailer call is refused after disposal or while setup is running. Its result reports
        // only the native status.
        if (Interlocked.Read(ref _disposed) == 1 || Interlocked.Read(ref _initInProgress) == 1)
        {
            return false;
        }
        
        StatusCode status = StatusCode.FAILED;
        NativeExceptions.Try(()=> status = OzNativeCodecApi.Instance.CloseMMAndWriteTrailer(_instance));
        return status == StatusCode.OK;
    }

    public void Dispose()
    {
        if (Interlocked.Exchange(ref _disposed, 1) != 0)
        {
            return;
        }
        
        if ( _instance != IntPtr.Zero )
        {
            // If either stream has a write in progress, Dispose waits on both events before it
            // releases the native multiplexer.
            if (!_canDispose_audio.IsSet || !_canDispose_video.IsSet)
            {
                _canDispose_audio.Wait();
                _canDispose_video.Wait();
            }
            
            OzNativeCodecApi.Instance.ReleaseMediaMultiplexer(_instance);
            _instance = IntPtr.Zero;
        }
    }
}
