using System.IO;

namespace Ozeki.Media
{
    /// <summary>
    ///     A file playback that plays back a mp3 file via RTP.
    /// </summary>
    public class MP3StreamPlayback : AudioStreamPlayback
    {
        /// <summary>
        ///     Creates a new file playback using the file identified in the parameters.
        /// </summary>
        /// <param name="audioFilePath">Path to the audio file</param>
        public MP3StreamPlayback(string audioFilePath) : base(audioFilePath) { }

        /// <summary>
        ///     Creates a new file playback using the file identified in the parameters.
        /// </summary>
        /// <param name="audioFilePath">Path to the audio file</param>
        /// <param name="repeat">Playback repeated</param>
        /// <param name="cacheStream">Audio cached before playback</param>
        public MP3StreamPlayback(string audioFilePath, bool repeat, bool cacheStream)
            : base(audioFilePath, repeat, cacheStream) { }

        /// <summary>
        ///     Creates a new file playback using the file identified in the parameters.
        /// </summary>
        /// <param name="audioFilePath">Path to the audio file</param>
        /// <param name="repeat">Playback repeated</param>
        /// <param name="cacheStream">Audio cached before playback</param>
        /// <param name="packetizationTime">How often data is sent </param>
        public MP3StreamPlayback(string audioFilePath, bool repeat, bool cacheStream, uint packetizationTime)
            : base(audioFilePath, repeat, cacheStream, packetizationTime) { }

        /// <summary>
        ///     Creates a new file playback using the stream identified in the parameters.
        /// </summary>
        /// <param name="stream">Stream containing the audio file</param>
        public MP3StreamPlayback(Stream stream)
            : base(stream) { }

        /// <summary>
        ///     Creates a new file playback using the stream identified in the parameters.
        /// </summary>
        /// <param name="stream">Stream containing the audio file</param>
        /// <param name="repeat">Playback repeated</param>
        /// <param name="cacheStream">Audio cached before playback</param>
        public MP3StreamPlayback(Stream stream, bool repeat, bool cacheStream)
            : base(stream, repeat, cacheStream) { }

        /// <summary>
        ///     Creates a new file playback using the stream identified in the parameters.
        /// </summary>
        /// <param name="stream">Stream containing the audio file</param>
        /// <param name="repeat">Playback repeated</param>
        /// <param name="cacheStream">Audio cached before playback</param>
        /// <param name="packetizationTime">How often data is sent</param>
        protected MP3StreamPlayback(Stream stream, bool repeat, bool cacheStream, uint packetizationTime)
            : base(stream, repeat, cacheStream, packetizationTime) { }

        /// <summary>
        ///     Loads the file in the mp3 format.
        /// </summary>
        /// <param name="stream">The mp3 file to be loaded</param>
        /// <returns>Returns the reader for the file</returns>
        protected override WaveFileStream LoadReader(Stream stream)
        {
            // The reader sets OutputFormat as a side effect, so it must run before any output
            // format is read.
            var reader = new Mp3FileReader(stream);
            // Output packets carry 20 units of audio each, presumably milliseconds, regardless of
            // the packetizationTime passed to the constructor.
            this.OutputFormat = reader.Format.AsVoIPMediaFormat(20);
            return reader;
        }
    }
}
