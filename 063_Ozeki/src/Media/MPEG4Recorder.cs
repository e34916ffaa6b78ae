/*
 * Records audio and video packets into two separate intermediate stores and later multiplexes them
 * into one MPEG-4 file at Path. The stores are either files named after the target path with
 * "_audio" and "_video" suffixes, or streams the caller supplies. Callers feed media through
 * AudioRecorder and VideoRecorder, then call Multiplex. That work runs on a task pool thread: it
 * stops both recorders, reopens the stores for reading, aligns the first audio and video
 * timestamps, interleaves packets by mapped time into an MPEG4Writer, and raises MultiplexFinished
 * with the outcome. Dispose releases the two recorders under a lock.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>Creates an H264 and an AAC file in MPEG-4 format.</summary>
    public class MPEG4Recorder : IDisposable
    {
        /// <summary>
        /// Used as the first TimeMapper argument for both streams.
        /// </summary>
        private const int MsPerSecond = 1000;

        /// <summary>
        /// Shared by the audio recorder and the MPEG4Writer, so the intermediate audio and the
        /// final audio track describe the same format.
        /// </summary>
        private AudioFormat _audioFormat;

        private MPEG4AudioRecorder _audioRecorder;
        private MPEG4VideoRecorder _videoRecorder;

        private readonly object _sync;
        /// <summary>
        /// Set to 1 by the first Dispose call through Interlocked.Exchange, so later calls do
        /// nothing.
        /// </summary>
        private int _disposed;

        private ILog _log;
        private H264Transcoder transcoder;

        /// <summary>Creates an MPEG-4 file</summary>
        public MPEG4Recorder(string path) : this(path, false)
        {
            // The chained private constructor has already run at this point, so Path and
            // _audioFormat are set before the recorders are built from them.
            _videoRecorder = new MPEG4VideoRecorder(new VideoMdatFile(this.Path + "_video", MdatFile.Operation.Write));
            _audioRecorder = new MPEG4AudioRecorder(new AudioMdatFile(this.Path + "_audio", MdatFile.Operation.Write), _audioFormat);
        }
        public MPEG4Recorder(string path, Stream videoStream, Stream audioStream) : this(path, true)
        {
            // Both streams are written now and read back later in DoMultiplex, so they must
            // support reading and setting Position.
            _videoRecorder = new MPEG4VideoRecorder(new VideoMdatFile(videoStream, MdatFile.Operation.Write));
            _audioRecorder = new MPEG4AudioRecorder(new AudioMdatFile(audioStream, MdatFile.Operation.Write), _audioFormat);
            // Keeping the streams makes DoMultiplex take the stream branch instead of reopening
            // the suffixed files.
            _audioStream = audioStream;
            _videoStream = videoStream;
        }
        private MPEG4Recorder(string path, bool temp)
        {
            this.Path = path;
            // Any existing output file is removed up front, and failures to remove it are ignored.
            DeleteFileIfExists();
            _sync = new object();
            // Audio arguments 16000, 1, 16, 20 fix the format for both recording and the output
            // track.
            _audioFormat = new AudioFormat(16000, 1, 16, 20);
            _log = LogManager.GetLogger("Media.MPEG4Recorder.");
        }
        public string Path { get; private set; }


        public event EventHandler<VoIPEventArgs<bool>> MultiplexFinished;

        public void Multiplex()
        {
            // Only the first call starts multiplexing; later calls return at once and raise no
            // event.
            if (Interlocked.Exchange(ref isStarted, 1) != 0)
            {
                return;
            }
            // Work runs on a task pool thread, so MultiplexFinished is raised on that thread and
            // not on the caller's.
            Task.Factory.StartNew(DoMultiplex);
        }
        public int FramesCount
        {
            get { return _videoRecorder.FramesCount; }
        }

        private void DoMultiplex()
        {
            // Both recorders stop before reading so no packet is added to a store while it is
            // being read back.
            _videoRecorder.StopAndWait();
            _audioRecorder.StopAndWait();

            AudioMdatFile audioMdat = null;
            VideoMdatFile videoMdat = null;
            MPEG4Writer mpeg4Writer = null;
            bool failed = false;

            try
            {
                VideoFormat format = _videoRecorder.Format;

                if (format != null)
                {
                    LogManager.LogWithCode(_log, 53010, "Video format found, creating H264Transcoder.");
                    // A transcoder exists only when the recorder learned a video format; without
                    // one, non-H264 packets are dropped in the loop below.
                    transcoder = new H264Transcoder(format.Width, format.Height, format.MaxFramerate, _videoRecorder.H264TranscodeRequired);
                }
                // convert _videoStream to VideoMdatFile
                if (_videoStream != null && _audioStream !=  null) {
                    // The streams sit at their end after writing, so they are rewound before
                    // reading.
                    _audioStream.Position = 0;
                    _videoStream.Position = 0;
                    audioMdat = new AudioMdatFile(_audioStream, MdatFile.Operation.Read);
                    videoMdat = new VideoMdatFile(_videoStream, MdatFile.Operation.Read);

                }
                else
                {
                    // In the file case the recorders are disposed, which closes their write-mode
                    // stores, before the same paths are reopened in read mode.
                    _audioRecorder.Dispose();
                    _videoRecorder.Dispose();
                    audioMdat = new AudioMdatFile(Path + "_audio", MdatFile.Operation.Read);
                    videoMdat = new VideoMdatFile(Path + "_video", MdatFile.Operation.Read);
                }
                // An empty store counts as an absent track.
                bool hasVideo = videoMdat.GetLength() != 0;
                bool hasAudio = audioMdat.GetLength() != 0;

                // Video data without a known format cannot be described to the writer, so the
                // track is dropped.
                if (hasVideo && format == null)
                {
                    LogManager.LogWithCode(_log, 53503);
                    hasVideo = false;
                }

                if (hasVideo && hasAudio)
                {
                    LogManager.LogWithCode(_log, 53501, "audio, video");
                    mpeg4Writer = new MPEG4Writer(this.Path, _audioFormat, format);
                }
                else if (hasVideo)
                {
                    LogManager.LogWithCode(_log, 53501, "video");
                    mpeg4Writer = new MPEG4Writer(this.Path, null, format);
                }
                else if (hasAudio)
                {
                    LogManager.LogWithCode(_log, 53501, "audio");
                    mpeg4Writer = new MPEG4Writer(this.Path, _audioFormat, null);
                }
                else
                {
                    // With no track the stores are deleted and false is reported. The finally
                    // block then finds no writer to dispose.
                    LogManager.LogWithCode(_log, 53502);
                    audioMdat.Delete();
                    videoMdat.Delete();
                    this.OnMultiplexFinished(false);
                    return;
                }

                TimeMapper atimeMapper = null;
                TimeMapper vtimeMapper = null;

                // A writer that fails to initialise reports false. The stores are left in place on
                // this path.
                if (!mpeg4Writer.Init())
                {
                    OnMultiplexFinished(false);
                    return;
                }

                if (hasAudio && hasVideo)
                {
                    // The gap is measured in both directions. The smaller result picks the
                    // direction used: the stream of the other mapper gets that value as an offset
                    // and an empty placeholder sample at time zero. Example: if firstAudioDiff is
                    // 40 and firstVideoDiff is larger, video is offset by 40 and an empty video
                    // sample is written at 0.
                    uint firstAudioDiff = new TimeMapper().ElapsedTime(_audioRecorder.FirstAudioTs, _videoRecorder.FirstVideoTs);
                    uint firstVideoDiff = new TimeMapper().ElapsedTime(_videoRecorder.FirstVideoTs, _audioRecorder.FirstAudioTs);
                    if (firstAudioDiff < firstVideoDiff)
                    {
                        atimeMapper = new TimeMapper(MsPerSecond, 0);
                        vtimeMapper = new TimeMapper(MsPerSecond, firstAudioDiff);
                        LogManager.LogWithCode(_log, 53505, 0, firstAudioDiff);
                        LogManager.LogWithCode(_log, 53506, "video", firstAudioDiff);
                        mpeg4Writer.WriteH264VideoData(new byte[0], 0);
                    }
                    else
                    {
                        atimeMapper = new TimeMapper(MsPerSecond, firstVideoDiff);
                        vtimeMapper = new TimeMapper(MsPerSecond, 0);
                        LogManager.LogWithCode(_log, 53505, firstVideoDiff, 0);
                        LogManager.LogWithCode(_log, 53506, "audio", firstVideoDiff);
                        mpeg4Writer.WritePCMAudioData(new byte[0], 0);
                    }
                }
                else if (hasAudio)
                {
                    atimeMapper = new TimeMapper(MsPerSecond, 0);
                }
                else
                {
                    vtimeMapper = new TimeMapper(MsPerSecond, 0);
                }

                // A missing track counts as already finished. This also keeps the null mapper of
                // that track from being read, because the conditions below short-circuit on these
                // flags.
                bool audioFinished = !hasAudio;
                bool videoFinished = !hasVideo;

                while (!audioFinished || !videoFinished)
                {
                    if (!audioFinished)
                    {
                        // Audio is read only while video is at or ahead of it in mapped time.
                        // Example: if audio is at 400 and video at 360, audio waits and video is
                        // read next.
                        if (videoFinished || vtimeMapper.ExternalTime >= atimeMapper.ExternalTime)
                        {
                            AudioData packet = audioMdat.ReadAudioPacket();
                            if (packet == null || packet.Data == null)
                            {
                                audioFinished = true;
                            }
                            else
                            {
                                atimeMapper.UpdateSystemTime(packet.Timestamp);
                                // Audio times are passed divided by 1000.0, while video times are
                                // passed undivided.
                                mpeg4Writer.WritePCMAudioData(packet.Data, atimeMapper.ExternalTime/1000.0);
                            }
                        }
                    }
                    if (!videoFinished)
                    {
                        // Video is read only while audio is at or ahead of it; when the times are
                        // equal both streams read in the same pass.
                        if (audioFinished || atimeMapper.ExternalTime >= vtimeMapper.ExternalTime)
                        {
                            VideoData pkt = videoMdat.ReadVideoPacket();
                            if (pkt == null)
                            {
                                videoFinished = true;
                            }
                            else
                            {
                                vtimeMapper.UpdateSystemTime(pkt.Timestamp);
                                if (pkt.Format.CodecType == VideoType.H264)
                                {
                                    mpeg4Writer.WriteH264VideoData(pkt.Data, vtimeMapper.ExternalTime);
                                }
                                else
                                {
                                    // Without a transcoder, non-H264 packets are skipped, but the
                                    // video time has already advanced.
                                    if (this.transcoder != null)
                                    {
                                        VideoData transcodedPacket = null;

                                        

                                        // Transcoding runs through NativeExceptions.Try. A packet
                                        // that yields no output is left null and skipped.
                                        NativeExceptions.Try(() => {
                                            transcodedPacket = this.transcoder.Transcode(new VideoData(pkt.Format, pkt.Data, vtimeMapper.ExternalTime));
                                        });

                                        if (transcodedPacket != null)
                                        {

                                            mpeg4Writer.WriteH264VideoData(transcodedPacket.Data, transcodedPacket.Timestamp);
                                        }
                                    
                                    }
                                }
                            }
                        }

                    }
                }

                // Reached only after both tracks are exhausted. The intermediate stores are then
                // deleted; on an exception they stay.
                if (this.transcoder != null) {
                    this.transcoder.Dispose();
                }

                audioMdat.Delete();
                videoMdat.Delete();
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown. The event below then reports false.
                _log.Log(LogLevel.Error, 56033, ex.Message);
                failed = true;
            }
            finally
            {
                // Writer disposal runs on every path after the writer exists, and its exceptions
                // are swallowed so the result event can still be raised.
                try
                {
                    if (mpeg4Writer != null)
                    {
                        mpeg4Writer.Dispose();
                    }
                }
                catch
                {
                }
            }

            // Early returns inside the try raise false and skip this line. A normal finish ends
            // here with true, a caught exception with false.
            OnMultiplexFinished(!failed);
        }

        private void OnMultiplexFinished(bool success)
        {
            // Copying the delegate to a local keeps a concurrent unsubscribe from turning it null
            // between the check and the call.
            var handler = MultiplexFinished;
            if (handler != null) handler(this, new VoIPEventArgs<bool>(success));
        }

        private void DeleteFileIfExists()
        {
            try
            {
                if (File.Exists(Path))
                {
                    File.Delete(Path);
                }
            }
            catch (Exception)
            {
            }
        }
        public IAudioReceiver AudioRecorder
        {
            get { return _audioRecorder; }
        }
        public IVideoReceiver VideoRecorder
        {
            get { return _videoRecorder; }
        }
        /// <summary>
        /// Used to dispose the MPEG4Recorder
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Used to dispose the MPEG4Recorder
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // The finalizer passes false and only sets the flag; recorders are released only by an
            // explicit Dispose.
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
                return;

            if (disposing)
            {
                // After this the recorder properties return null.
                lock (_sync)
                {
                    _audioRecorder.Dispose();
                    _videoRecorder.Dispose();

                    _videoRecorder = null;
                    _audioRecorder = null;
                }
            }
        }

        ~MPEG4Recorder()
        {
            Dispose(false);
        }

        /// <summary>
        /// Set to 1 by the first Multiplex call.
        /// </summary>
        private int isStarted;
        private Stream _videoStream;
        private Stream _audioStream;
    }
}
