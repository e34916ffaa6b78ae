using System.IO;

namespace Ozeki.Media
{
    using System;

    /// <summary>
    ///     Instances of this class record received RTP streams to mp3 files.
    /// </summary>
    public class MP3StreamRecorder : AudioReceiver, IMedia
    {
        private delegate void MP3WriteDelegate(AudioData data);
        private delegate void VoidDelegate();

        private LameMP3FileWriter _mp3Writer;
        private NativeMP3Writer _mp3Writer_linux;

        private Stream _stream;
        private uint _mpegBitRate;
        private bool _paused;

        /// <summary>
        /// Bound once in the constructor to the Windows or Linux writer; on any other platform they
        /// stay null, so Start, writing and Dispose throw.
        /// </summary>
        private MP3StreamRecorder.VoidDelegate _dispose;
        private MP3StreamRecorder.MP3WriteDelegate _write;
        private MP3StreamRecorder.VoidDelegate _init;

        private void Dispose_win()
        {
            if (_mp3Writer == null)
            {
                return;
            }
            _mp3Writer.Close();
            _mp3Writer.Dispose();
        }

        private void Dispose_linux()
        {
            if (_mp3Writer_linux == null)
            {
                return;
            }
            _mp3Writer_linux.CloseAndWriteTrailer();
            _mp3Writer_linux.Dispose();
        }

        /// <summary>
        /// Restarting closes the old writer and rewinds the stream, so a new Start overwrites the
        /// earlier recording from offset 0.
        /// </summary>
        private void Init_win()
        {
            lock (_sync)
            {
                if (_mp3Writer != null)
                {
                    try
                    {
                        _mp3Writer.Close();
                        _mp3Writer.Dispose();
                    }
                    catch
                    {
                    }
                    _stream.Seek(0, SeekOrigin.Begin);
                    _stream.SetLength(0);
                }
                // The LAME preset sets quality; the requested mpegBitRate is not used here.
                _mp3Writer = new LameMP3FileWriter(_stream, this.AudioWaveFormat, LAMEPreset.V1);
            }
        }

        private void Init_linux()
        {
            lock (_sync)
            {
                if (_mp3Writer_linux != null)
                {
                    try
                    {
                        _mp3Writer_linux.CloseAndWriteTrailer();
                        _mp3Writer_linux.Dispose();
                    }
                    catch
                    {
                    }
                    _stream.Seek(0, SeekOrigin.Begin);
                    _stream.SetLength(0);
                }

                _mp3Writer_linux = new NativeMP3Writer(_stream);
                // The Linux writer always encodes at 192000 bit/s, ignoring mpegBitRate.
                _mp3Writer_linux.Init(this.AudioWaveFormat, 192000);
            }
        }

        private void Write_win(AudioData data)
        {
            if (_mp3Writer == null)
            {
                return;
            }

            _mp3Writer.Write(data.Data, 0, data.Data.Length);
        }

        private void Write_linux(AudioData data)
        {
            if (_mp3Writer_linux == null)
            {
                return;
            }

            _mp3Writer_linux.WriteAudio(data);

        }

        /// <summary>
        ///     The desired AudioWaveFormat of the mp3 recording.
        /// </summary>
        public AudioWaveFormat AudioWaveFormat { get; private set; }

        /// <summary>
        ///     Path to the recording file.
        /// </summary>
        public string FilePath { get; private set; }

        /// <summary>
        ///     Indicates if the recorder is recording or not.
        /// </summary>
        public bool IsStreaming { get; private set; }

        /// <summary>
        ///     Triggered when the recording is stopped.
        /// </summary>
        public event EventHandler<EventArgs> Stopped;
        /// <summary>
        /// Static, so every recorder instance shares one lock and writes from separate recorders
        /// serialise.
        /// </summary>
        private static readonly object _sync = new object();

        /// <summary>
        ///     Creates a mp3 recorder using the file identified in the parameter.
        /// </summary>
        /// <param name="filePath">Path to the recording file</param>
        public MP3StreamRecorder(string filePath)
            : this(filePath, new AudioWaveFormat())
        {
            FilePath = filePath;
        }

        /// <summary>
        ///     Creates a mp3 recorder using the file identified in the parameter.
        /// </summary>
        /// <param name="filePath">Path to the recording file</param>
        /// <param name="audioWaveFormat">The desired audio wave format</param>
        public MP3StreamRecorder(string filePath, AudioWaveFormat audioWaveFormat)
            : this(File.Create(filePath), audioWaveFormat)
        {
            FilePath = filePath;
        }

        /// <summary>
        ///     Creates a mp3 recorder using the stream identified in the parameter.
        /// </summary>
        /// <param name="stream">The stream the mp3 should be recorded on</param>
        public MP3StreamRecorder(Stream stream)
            : this(stream, new AudioWaveFormat())
        {
            FilePath = null;
        }

        /// <summary>
        ///     Creates a mp3 recorder using the stream identified in the parameter.
        /// </summary>
        /// <param name="stream">The stream the mp3 should be recorded on</param>
        /// <param name="audioWaveFormat">The desired audio wave format</param>
        public MP3StreamRecorder(Stream stream, AudioWaveFormat audioWaveFormat)
            : this(stream, audioWaveFormat, 128)
        {
            FilePath = null;
        }

        /// <summary>
        ///     Creates a mp3 recorder using the file identified in the parameter.
        /// </summary>
        /// <param name="filePath">The path to the record file</param>
        /// <param name="audioWaveFormat">The desired audio wave format</param>
        /// <param name="mpegBitRate">The desired bit rate</param>
        public MP3StreamRecorder(string filePath, AudioWaveFormat audioWaveFormat, uint mpegBitRate)
            : this(File.Create(filePath), audioWaveFormat, mpegBitRate)
        {
            FilePath = filePath;
        }

        /// <summary>
        ///     Creates a mp3 recorder using the stream identified in the parameter.
        /// </summary>
        /// <param name="stream">The stream the mp3 should be recorded on</param>
        /// <param name="audioWaveFormat">The desired audio wave format</param>
        /// <param name="mpegBitRate">The desired bit rate</param>
        public MP3StreamRecorder(Stream stream, AudioWaveFormat audioWaveFormat, uint mpegBitRate)
        {
            _stream = stream;
            _mpegBitRate = mpegBitRate;
            AudioWaveFormat = audioWaveFormat;

            if (CyneTraWindows.IsRunningOnWindows())
            {
                _write = Write_win;
                _init = Init_win;
                _dispose = Dispose_win;
            }
            else if (CyneTraWindows.IsRunningOnLinux())
            {
                _write = Write_linux;
                _init = Init_linux;
                _dispose = Dispose_linux;
            }
            // Only PCM matching the wave format's rate, channels and bit depth is accepted.
            SetReceiveFormats(new[] { new AudioFormat(audioWaveFormat.SampleRate, audioWaveFormat.Channels, audioWaveFormat.BitsPerSample) });
        }

        /// <summary>
        ///     Disposes the recorder and its resources.
        /// </summary>
        /// <param name="disposing">
        ///     Indicates if the method was called explicitly, which means, every unmanaged or managed
        ///     resources must be disposed.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // Stop raises Stopped when recording; then the writer is finalised before the stream
            // is closed so the trailer reaches the stream. Errors here are swallowed.
            Stop();

            try
            {
                _dispose();

                if (_stream != null)
                {
                    _stream.Close();
                    _stream.Dispose();
                }
            }
            catch
            {
                // Do nothing
            }

            base.Dispose(disposing);
        }

        /// <summary>
        ///     Starts the recording.
        /// </summary>
        public void Start()
        {
            lock (_sync)
            {
                // A repeated Start is ignored; after Stop, Start reinitialises the writer and
                // rewinds the stream, after Pause it resumes with the open writer.
                if (IsStreaming)
                {
                    return;
                }

                IsStreaming = true;

                if (!_paused)
                {
                    InitWaveRecorder();
                }
                _paused = false;
            }
        }

        /// <summary>
        ///     Pauses the recording.
        /// </summary>
        public void Pause()
        {
            // Pause does not raise Stopped, and the next Start resumes the recording.
            lock (_sync)
            {
                _paused |= IsStreaming;
                IsStreaming = false;
            }
        }

        /// <summary>
        ///     Stops the recording.
        /// </summary>
        public void Stop()
        {
            lock (_sync)
            {
                _paused = false;
                if (!IsStreaming)
                {
                    return;
                }
                IsStreaming = false;
                OnStopped();
            }
        }

        private void InitWaveRecorder()
        {
            _init();
        }

        private void OnStopped()
        {
            if (Stopped != null)
            {
                Stopped(this, EventArgs.Empty);
            }
        }

        protected override void OnDataReceived(object sender, AudioData data)
        {
            // Checked outside the lock, so a frame arriving during Stop may still be written.
            if (!IsStreaming)
            {
                return;
            }

            lock (_sync)
            {
                _write(data);
            }
        }
    }

}
