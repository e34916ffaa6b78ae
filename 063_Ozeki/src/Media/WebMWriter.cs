/*
 * Wraps a native media multiplexer that packs VP8 video and Opus audio into WebM. The output goes
 * to a file, or, when no path is given, out through the OnWebMDataWritten event as byte arrays.
 * Callers construct the object and call Init, which creates the native instance and sets up the
 * streams and output. They then feed encoded frames through the two write methods and finally call
 * Dispose. The write methods and Dispose share one lock, two reset events and a disposed flag, so
 * writes after disposal are ignored and the body of Dispose runs once.
 */
using Ozeki.Common;
using Ozeki.Media;
using System;
using System.Threading;
using static Ozeki.Common.NativeExceptions;

namespace Ozeki.Media
{
    public class WebMWriter : IDisposable
    {
        /// <summary>
        /// Both events start set. Each write resets its event around the native call, and Dispose
        /// waits on both events before releasing the native instance.
        /// </summary>
        private ManualResetEventSlim _canDispose_audio = new ManualResetEventSlim(true);
        private ManualResetEventSlim _canDispose_video = new ManualResetEventSlim(true);
        /// <summary>
        /// Is 1 while Init is running, and the write methods return at once while it is set.
        /// </summary>
        private long _initInProgress = 0;
        /// <summary>
        /// Held in a field so that the callback handed to the native virtual output stays
        /// referenced for as long as this object lives.
        /// </summary>
        protected CommonNativeDelegates.FFMPEGWriteDelegate _native_write = null;
        protected readonly String _path;
        protected readonly AudioFormat _audioInfo;
        protected readonly VideoFormat _videoInfo;
        protected IntPtr _instance;
        protected Int64 _disposed;
        protected readonly object _sync;
        protected readonly ILog _log;
        protected int _videoWrites;
        protected int _audioWrites;
        protected double _frameRate;
        /// <summary>
        /// Copied from _path in Init, and InitFormats chooses between file and event output from
        /// it.
        /// </summary>
        protected String path;
        private Int64 _prevAudioPts;
        private Int64 _prevVideoPts;

        /// <summary>
        /// The event is fired when write operation occurs in WebM Media Multiplexer
        /// </summary>
        public event EventHandler<OzEventArgs<byte[]>> OnWebMDataWritten;

        /// <summary>
        /// Internal method that gets called by the WebM Media Multiplexer when write occurs.
        /// </summary>
        /// <param name="obj">Opaque pointer of library object</param>
        /// <param name="data">Pointer to the WebM encoded data</param>
        /// <param name="size">Size of the data</param>
        /// <returns>Always returns 'size'</returns>
        protected int NativeWriteOccured(IntPtr obj, IntPtr data, int size)
        {
            // Copies the handler into a local so an unsubscribe between the null check and the
            // call cannot leave a null delegate to invoke.
            var ev = OnWebMDataWritten;
            if (ev != null)
            {
                // Each call copies the native bytes into a new managed array, so every event
                // carries its own buffer.
                var webm_data = new byte[size];
                System.Runtime.InteropServices.Marshal.Copy(data, webm_data, 0, size);
                ev(this, new OzEventArgs<byte[]>(webm_data));
            }

            // Reports the full size as written whether or not any handler is attached.
            return size;
        }

        /// <summary>
        ///     Create a WebM Media Multiplexer
        /// </summary>
        /// <param name="path">Path to the WebM file. If this parameter is null, the multiplexer 
        /// will emit the encoded data to the <see cref="OnWebMDataWritten" /> event
        /// instead of saving it in a file.
        /// </param>
        /// <param name="audioInfo">Audio format information, can be null</param>
        /// <param name="videoInfo">Video format information, can be null</param>
        /// <param name="frameRate">FPS of video input</param>
        public WebMWriter(string path, AudioFormat audioInfo, VideoFormat videoInfo, double frameRate = 0)
        {
            _path = path;
            _audioInfo = audioInfo;
            _videoInfo = videoInfo;
            _frameRate = frameRate;
            // A frameRate of 0 falls back to the video format's MaxFramerate.
            if(_frameRate == 0)
            {
                _frameRate = videoInfo.MaxFramerate;
            }
            _sync = new object();
            _log = LogManager.GetLogger("Media.WebMWriter.");
        }

        ~WebMWriter()
        {
            // The finalizer runs the same Dispose, and the _disposed flag makes any later call
            // return at once.
            Dispose();
        }

        /// <summary>
        ///     Initialize the media multiplexer
        /// </summary>
        /// <returns>Returns true of init was successful</returns>
        public bool Init()
        {
            // Set before the native instance exists, so writes return early until the streams and
            // output are open.
            Interlocked.Exchange(ref _initInProgress, 1);
            Try(() =>
            {
                _instance = OzNativeCodecApi.Instance.CreateMediaMultiplexer();
            });

            path = _path;

            // A zero handle means creation failed. Dispose then sets the disposed flag, so later
            // writes are ignored.
            if (_instance == IntPtr.Zero)
            {
                Dispose();
                return false;
            }

            if (!InitFormats())
            {
                Dispose();
                return false;
            }

            // Cleared only on success; on either failure path it stays 1 and the object is already
            // disposed.
            Interlocked.Exchange(ref _initInProgress, 0);
            return true;
        }

        protected bool InitFormats()
        {
            // With both formats present, the steps run in order: "webm" container, VP8 video
            // stream, then Opus audio stream. The method returns false at the first status that is
            // not OK.
            if (_videoInfo != null && _audioInfo != null)
            {
                // Starts as FAILED, so the check below fails unless the native call assigns OK.
                StatusCode sts = StatusCode.FAILED;
                _ = _audioInfo.SampleRate;

                Try(() =>
                {
                    sts = OzNativeCodecApi.Instance.InitMMFormat(_instance, "webm");
                });
                if (sts != StatusCode.OK)
                {
                    return false;
                }

                Try(() =>
                {
                    sts = OzNativeCodecApi.Instance.InitMMVideoStream(_instance,
                        _videoInfo.Width,
                        _videoInfo.Height,
                        _videoInfo.MaxFramerate,
                        _videoInfo.MaxBitrate,
                        OzNativeCodec.VP8);
                });

                if (sts != StatusCode.OK)
                {
                    return false;
                }

                Try(() =>
                {
                    sts = OzNativeCodecApi.Instance.InitMMAudioStream(_instance,
                            _audioInfo.SampleRate,
                            _audioInfo.Channels,
                            _audioInfo.AudioCodecBitrate,
                            OzNativeCodec.OPUS);
                });

                if (sts != StatusCode.OK)
                {
                    return false;
                }

            }
            else if (_videoInfo != null)
            {
                StatusCode sts = StatusCode.FAILED;

                Try(() =>
                {
                    sts = OzNativeCodecApi.Instance.InitMMVideoStream(_instance,
                        _videoInfo.Width,
                        _videoInfo.Height,
                        _videoInfo.MaxFramerate,
                        _videoInfo.MaxBitrate,
                        OzNativeCodec.VP8);
                });

                if (sts != StatusCode.OK)
                {
                    return false;
                }
            }
            else
            {
                // Audio without video, or no formats at all, makes Init fail.
                return false;
            }

            // A non-empty path opens a file, while a null or empty path routes output through
            // NativeWriteOccured and the event.
            if (!String.IsNullOrEmpty(path))
            {
                return OzNativeCodecApi.Instance.OpenFileForMM(_instance, path) == StatusCode.OK ? true : false;
            }
            else
            {
                _native_write = NativeWriteOccured;
                return OzNativeCodecApi.Instance.OpenVirtualOutForMM(_instance, _native_write) == StatusCode.OK ? true : false;
            }
        }

        public void WriteVP8VideoData(byte[] data, long pts)
        {
            // Quick check without the lock, so calls made before Init completes or after Dispose
            // skip locking.
            if (Interlocked.Read(ref _disposed) == 1 || Interlocked.Read(ref _initInProgress) == 1)
            {
                return;
            }

            lock (_sync)
            {
                _prevVideoPts = pts;
                // Resetting marks a native video write as in progress for Dispose.
                _canDispose_video.Reset();
                // Checked again inside the lock, because Dispose may have set the flag after the
                // first check.
                if (Interlocked.Read(ref _disposed) == 1)
                {
                    _canDispose_video.Set();
                    return;
                }
                Try(() =>
                {
                    OzNativeCodecApi.Instance.MMWriteEncodedVideo(_instance, data, data.Length, pts);
                });
                // Set again after the native call returns, so Dispose can go ahead.
                _canDispose_video.Set();
                _videoWrites++;
            }
        }

        public void WriteOpusAudioData(byte[] data, long timestamp)
        {
            if (Interlocked.Read(ref _disposed) == 1 || Interlocked.Read(ref _initInProgress) == 1)
            {
                return;
            }

            // Follows the same order as the video path, using the audio event.
            lock (_sync)
            {
                _prevAudioPts = timestamp;
                _canDispose_audio.Reset();
                if (Interlocked.Read(ref _disposed) == 1)
                {
                    _canDispose_audio.Set();
                    return;
                }
                Try(() =>
                {
                    OzNativeCodecApi.Instance.MMWriteEncodedAudio(_instance, data, data.Length, timestamp);
                });
                _canDispose_audio.Set();
                _audioWrites++;
            }
        }

        private void NativeRelease()
        {
            Try(() =>
            {
                OzNativeCodecApi.Instance.ReleaseMediaMultiplexer(_instance);
            });
            // Zeroing the handle keeps the instance check in Dispose from releasing it a second
            // time.
            _instance = IntPtr.Zero;
        }

        public void Dispose()
        {
            // Exchange returns the previous value, so only the first caller goes on.
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
            {
                return;
            }

            // Taking the lock waits for any write that holds it to finish.
            lock (_sync)
            if (_instance != IntPtr.Zero)
            {
                // If either event is reset, Dispose waits for both before releasing. Both branches
                // end in NativeRelease.
                if (!_canDispose_audio.IsSet || !_canDispose_video.IsSet)
                {
                    _canDispose_audio.Wait();
                    _canDispose_video.Wait();

                    NativeRelease();
                }
                else
                {
                    NativeRelease();
                }
            }
        }
    }
}
