/*
 * Writes an MPEG-4 file by driving a native multiplexer through delegates that the constructor
 * binds per operating system: on Windows to MPEG4NativeAPI, on Linux to wrapper methods around
 * LinuxNativeApi. Callers must follow a set order: construct, call Init (which creates the handle
 * and then sets up the streams for whichever formats are non-null), write audio and video data,
 * then Dispose. The write methods and the release share the _sync lock and the _disposed flag, so
 * a write after disposal is silently dropped. The counts of write attempts are logged when the
 * writer is disposed.
 */
using Ozeki.Common;
using System.IO.MemoryMappedFiles;

namespace Ozeki.Media
{
    using System;
    using System.Threading;

    /// <summary>
    /// Writes MPEG-4 files based on the Ozeki Native DLL.
    /// </summary>
    public class MPEG4Writer : IDisposable
    {
        private readonly string _path;
        private readonly AudioFormat _audioInfo;
        private readonly VideoFormat _videoInfo;
        private IntPtr _instance;
        private int _disposed = 0;
        private readonly object _sync;
        private readonly ILog _log;
        private int _videoWrites;
        private int _audioWrites;
        private double _frameRate;

        #region New

        /// <summary>
        /// These delegate types match the native signatures, so the static Windows functions and
        /// the Linux instance wrappers can be used interchangeably.
        /// </summary>
        private delegate StatusCode NativeCreateMPEGWriter(string path, out IntPtr _instance);
        private delegate StatusCode NativeInitMPEGWriter_A(IntPtr _instance, AudioStreamInfo audioStreamInfo);
        private delegate StatusCode NativeInitMPEGWriter_AV(IntPtr _instance, AudioStreamInfo audioStreamInfo, VideoStreamInfo videoStreamInfo);
        private delegate StatusCode NativeInitMPEGWriter_V(IntPtr _instance, VideoStreamInfo videoStreamInfo);
        private delegate StatusCode NativeReleaseMPEGWriter(IntPtr _instance);
        private delegate StatusCode NativeWriteH264VideoData(IntPtr _instance, byte[] data, double pts);
        private delegate StatusCode NativeWritePCMAudioData(IntPtr _instance, byte[] data, double pts);

        private NativeCreateMPEGWriter createMPEGWriter;
        private NativeInitMPEGWriter_AV initMPEGWriter_AV;
        private NativeInitMPEGWriter_V initMPEGWriter_V;
        private NativeInitMPEGWriter_A initMPEGWriter_A;
        private NativeWritePCMAudioData writePCMAudioData;
        private NativeWriteH264VideoData writeH264VideoData;
        private NativeReleaseMPEGWriter releaseMPEGWriter;
        /// <summary>
        /// Set by CreateLinuxMPEGWriter and read by InitLinuxMPEGWriter, because the Linux
        /// multiplexer takes the output path at init time rather than at creation.
        /// </summary>
        private string path;

        #region Linux native functions

        /// <summary>
        /// The multiplexer is created without a path, and a zero handle is reported as FAILED.
        /// </summary>
        private StatusCode CreateLinuxMPEGWriter(String path, out IntPtr _instance)
        {
            this.path = path;
            _instance = LinuxNativeApi.CreateMPEG4Multiplexer();
            if (_instance != IntPtr.Zero)
                return StatusCode.OK;
            return StatusCode.FAILED;
        }
        /// <summary>
        /// The audio stream info is ignored, so on Linux the combined audio and video init sets up
        /// only the video stream.
        /// </summary>
        private StatusCode InitLinuxMPEGWriter(IntPtr _instance, AudioStreamInfo audioStreamInfo, VideoStreamInfo videoStreamInfo)
        {
            return InitLinuxMPEGWriter(_instance, videoStreamInfo);
        }
        private StatusCode InitLinuxMPEGWriter(IntPtr _instance, VideoStreamInfo videoStreamInfo)
        {
            // A native result of 0 means success. The path must already have been stored by
            // CreateLinuxMPEGWriter.
            int res = LinuxNativeApi.InitMPEG4Multiplexer(_instance, path, videoStreamInfo.Width, videoStreamInfo.Height, videoStreamInfo.FrameRate, 0);
            if (res == 0)
                return StatusCode.OK;
            return StatusCode.FAILED;
        }

        private StatusCode ReleaseLinuxMPEGWriter(IntPtr _instance)
        {
            LinuxNativeApi.ReleaseMPEG4Multiplexer(_instance);
            return StatusCode.OK;
        }
        /// <summary>
        /// On Linux, audio-only init and PCM writes always return FAILED.
        /// </summary>
        private StatusCode InitLinuxMPEGWriter(IntPtr _instance, AudioStreamInfo audioStreamInfo)
        {
            return StatusCode.FAILED;
        }
        private StatusCode WritePCMAudioDataLinux(IntPtr _instance, byte[] data, double pts)
        {
            return StatusCode.FAILED;
        }
        private StatusCode WriteH264VideoDataLinux(IntPtr _instance, byte[] data, double pts)
        {
            // The pts is cast to ulong, so any fractional part is dropped; for example, 1234.9
            // becomes 1234.
            int res = LinuxNativeApi.WriteVideoData(_instance, data, data.Length, (ulong)pts);
            if (res == 0)
                return StatusCode.OK;
            return StatusCode.FAILED;
        }
        #endregion

        public MPEG4Writer(string path, AudioFormat audioInfo, VideoFormat videoInfo, double frameRate = 0)
        {
            // Each operation is bound to an OS-specific function here, so the rest of the class
            // calls only the delegate fields.
            switch (CommonOS.Os)
            {
                case OsType.Win:
                    createMPEGWriter = MPEG4NativeAPI.CreateMPEGWriter;
                    initMPEGWriter_AV = MPEG4NativeAPI.InitMPEGWriter;
                    initMPEGWriter_V = MPEG4NativeAPI.InitMPEGWriter;
                    initMPEGWriter_A = MPEG4NativeAPI.InitMPEGWriter;
                    writePCMAudioData = MPEG4NativeAPI.WritePCMAudioData;
                    writeH264VideoData = MPEG4NativeAPI.WriteH264VideoData;
                    releaseMPEGWriter = MPEG4NativeAPI.ReleaseMPEG4Writer;
                    break;
                case OsType.Linux:
                    createMPEGWriter = CreateLinuxMPEGWriter;
                    initMPEGWriter_AV = InitLinuxMPEGWriter;
                    initMPEGWriter_V = InitLinuxMPEGWriter;
                    initMPEGWriter_A = InitLinuxMPEGWriter;
                    writePCMAudioData = WritePCMAudioDataLinux;
                    writeH264VideoData = WriteH264VideoDataLinux;
                    releaseMPEGWriter = ReleaseLinuxMPEGWriter;
                    break;
            }
        #endregion
            _path = path;
            _audioInfo = audioInfo;
            _videoInfo = videoInfo;
            _frameRate = frameRate;
            // A frame rate of 0 (the default) falls back to the video format's MaxFramerate; for
            // example, frameRate 0 with a MaxFramerate of 30 gives 30. When there is no video
            // format, the frame rate stays 0.
            if (frameRate == 0 && videoInfo != null)
            {
                _frameRate = videoInfo.MaxFramerate;
            }
            _sync = new object();
            _log = LogManager.GetLogger("Media.MPEG4Writer.");
        }

        /// <summary>
        /// Initializes the writer. After Init has been called the file creation begins.
        /// </summary>
        /// <returns>True if the initialization was successful, else false.</returns>
        public bool Init()
        {
            // On either failure the writer disposes itself, so a failed Init leaves an object that
            // cannot be used and later writes do nothing.
            if (createMPEGWriter(_path, out _instance) != StatusCode.OK)
            {
                Dispose();
                return false;
            }
            
            if (!InitFormats())
            {
                Dispose();
                return false;
            }

            return true;            
        }

        /// <summary>
        /// Releases the instance.
        /// </summary>
        ~MPEG4Writer()
        {
            Dispose();
        }

        /// <summary>
        /// Picks one init call by which formats are present, in this priority: both, audio only,
        /// then video only. With neither format it logs code 53504 and returns false.
        /// </summary>
        private bool InitFormats()
        {
            if (_audioInfo != null && _videoInfo != null)
            {
                AudioStreamInfo audio_info;
                // BitsPerSample is filled from the audio format's BitRate.
                audio_info.BitsPerSample = _audioInfo.BitRate;
                audio_info.Channels = _audioInfo.Channels;
                audio_info.SampleRate = _audioInfo.SampleRate;

                VideoStreamInfo video_info;
                // The resolved _frameRate is used here, not the format's own rate, so any override
                // given to the constructor wins.
                video_info.FrameRate = _frameRate;
                video_info.Height = _videoInfo.Height;
                video_info.Width = _videoInfo.Width;

                if (initMPEGWriter_AV(_instance, audio_info, video_info) != StatusCode.OK)
                {
                    LogManager.LogWithCode(_log, 53504, "audio and video");
                    return false;
                }
            }
            else if (_audioInfo != null)
            {
                AudioStreamInfo audio_info;
                audio_info.BitsPerSample = _audioInfo.BitRate;
                audio_info.Channels = _audioInfo.Channels;
                audio_info.SampleRate = _audioInfo.SampleRate;

                if (initMPEGWriter_A(_instance, audio_info) != StatusCode.OK)
                {
                    LogManager.LogWithCode(_log, 53504, "audio");
                    return false;
                }
            }
            else if (_videoInfo != null)
            {
                VideoStreamInfo video_info;
                video_info.FrameRate = _frameRate;
                video_info.Height = _videoInfo.Height;
                video_info.Width = _videoInfo.Width;

                if (initMPEGWriter_V(_instance, video_info) != StatusCode.OK)
                {
                    LogManager.LogWithCode(_log, 53504, "video");
                    return false;
                }
            }
            else
            {
                LogManager.LogWithCode(_log, 53504, "NO audio and NO video");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes raw audio data. This data will be encapsulated into the MP4 file and written to the created MPEG-4 file.
        /// </summary>
        /// <param name="data">Audio data which is encapsulated into the file.</param>
        /// <param name="pts">Audio timestamp.</param>
        public void WritePCMAudioData(byte[] data, double pts)
        {
            lock (_sync)
            {
                if (_disposed == 1 )
                {
                    return;
                }

                // The returned status is discarded, so _audioWrites counts write attempts rather
                // than successful writes.
                NativeExceptions.Try(() =>writePCMAudioData(_instance, data, pts));

                _audioWrites++;
            }
        }

        /// <summary>
        /// Writes raw H264 video data. This data will be encapsulated into the MP4 file and written to the created MPEG-4 file.
        /// </summary>
        /// <param name="data">Video data which is encapsulated into the file.</param>
        /// <param name="pts">Video timestamp.</param>
        public void WriteH264VideoData(byte[] data, double pts)
        {
            lock (_sync)
            {
                if (_disposed == 1)
                {
                    return;
                }

                // As with audio, the status is ignored and the counter counts write attempts.
                NativeExceptions.Try(() => writeH264VideoData(_instance, data, pts));
                _videoWrites++;
            }
        }

        /// <summary>
        /// Closes the writer.
        /// </summary>
        public void Dispose()
        {
            // The atomic exchange makes Dispose run its body once, whether it is called
            // explicitly, from a failed Init or from the finalizer.
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
            {
                return;
            }

            // The logging is wrapped so that a logging failure cannot stop the native release
            // below.
            try
            {
                LogManager.LogWithCode(_log, 53500, _audioWrites, _videoWrites);
            }
            catch { }

            // The lock waits for any write in progress. Zeroing the handle afterwards ensures a
            // second release is never attempted.
            lock (_sync)
            {
                if (_instance != IntPtr.Zero)
                {
                    NativeExceptions.Try(()=> releaseMPEGWriter(_instance));
                    _instance = IntPtr.Zero;
                }
            }

            GC.SuppressFinalize(this);
        }
    }
}
