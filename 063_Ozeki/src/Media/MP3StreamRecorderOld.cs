/*
 * Records incoming audio as MP3 into a stream or a new file. Start creates an Mp3Writer, Pause
 * stops accepting data but keeps the writer, and Stop ends recording and raises Stopped. Received
 * packets are written only while streaming. A Start that follows Stop rather than Pause replaces
 * the writer and truncates the stream, so earlier data is lost. All state changes go through
 * `sync`.
 */
using System;
using System.IO;

namespace Ozeki.Media
{
    internal class MP3StreamRecorderOld : AudioReceiver, IMedia
    {
        public bool IsStreaming { get; private set; }

        public event EventHandler<EventArgs> Stopped;

        private readonly object sync;
        private Mp3Writer mp3Writer;
        /// <summary>
        /// True only when Pause ran while streaming; it decides whether Start keeps the existing
        /// writer.
        /// </summary>
        private bool paused;
        private readonly Stream stream;
        private readonly uint mpegBitRate;
        private readonly AudioFormat audioFormat;

        /// <summary>
        /// The path-only constructor defaults to 8000 Hz, mono, 16-bit. The other defaults are a
        /// default AudioFormat and a 128 MPEG bit rate.
        /// </summary>
        public MP3StreamRecorderOld(string filePath)
            : this(filePath, new AudioFormat(8000, 1, 16))
        { }

        public MP3StreamRecorderOld(string filePath, AudioFormat audioFormat)
            : this(File.Create(filePath), audioFormat)
        { }

        public MP3StreamRecorderOld(Stream stream)
            : this(stream, new AudioFormat())
        { }

        public MP3StreamRecorderOld(Stream stream, AudioFormat audioFormat)
            : this(stream, audioFormat, 128)
        { }

        public MP3StreamRecorderOld(string filePath, AudioFormat audioFormat, uint mpegBitRate)
            : this(File.Create(filePath), audioFormat, mpegBitRate)
        { }

        public MP3StreamRecorderOld(Stream stream, AudioFormat audioFormat, uint mpegBitRate)
        {
            this.stream = stream;
            this.mpegBitRate = mpegBitRate;
            this.audioFormat = audioFormat;
            sync = new object();
            SetReceiveFormats(new[] { audioFormat });
        }

        protected override void Dispose(bool disposing)
        {
            // Stop runs before the writer is closed; any exception from Close, including when no
            // writer was ever created, is ignored.
            Stop();
            try
            {
                    mp3Writer.Close();
            }catch { }
            base.Dispose(disposing);
        }

        public void Start()
        {
            lock (sync)
            {
                if (IsStreaming)
                {
                    return;
                }
                IsStreaming = true;
                if (!paused)
                {
                    InitWaveRecorder();
                }
                paused = false;
            }
        }

        /// <summary>
        /// Pause keeps the writer open, so the next Start resumes writing after the data already
        /// recorded.
        /// </summary>
        public void Pause()
        {
            lock (sync)
            {
                // Pausing while not streaming leaves `paused` unchanged.
                paused |= IsStreaming;
                IsStreaming = false;
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                // Stop clears `paused` even when not streaming, so the next Start always begins a
                // new recording.
                paused = false;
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
            lock (sync)
            {
                if (mp3Writer != null)
                {
                    try
                    {
                        mp3Writer.Close();
                    }
                    catch (Exception){}
                    // The stream is rewound and truncated so the new writer starts at offset 0.
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.SetLength(0);
                }
                var wf = WaveFormatEx.AsWaveFormat(audioFormat);
                mp3Writer = new Mp3Writer(stream, wf, new BE_CONFIG(wf, mpegBitRate));
            }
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
            // This check runs outside the lock; the write itself is done under `sync`.
            if (!IsStreaming || mp3Writer == null)
            {
                return;
            }
            lock (sync)
            {
                mp3Writer.Write(data.Data);
            }
        }
    }
}
