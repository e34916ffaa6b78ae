using System.IO;

namespace Ozeki.Media
{
    /// <summary>
    /// Represents an audio playback session, which is able to play oga or ogg audio file.
    /// </summary>
    public class OGGStreamPlayback : AudioStreamPlayback {
        /// <summary>
        /// Creates a new OGGStreamPlayback instance.
        /// </summary>
        /// <param name="audioFilePath">The file path of the audio file loaded for playback.</param>
        public OGGStreamPlayback(string audioFilePath)
            : base(audioFilePath) { }

        /// <summary>
        /// Creates a new OGGStreamPlayback instance.
        /// </summary>
        /// <param name="audioFilePath">The file path of the audio file loaded for playback.</param>
        /// <param name="repeat">Determines that the stream player will start playback from the beginning or not.</param>
        /// <param name="cacheStream">Determines that the stream file is loaded into the memory or not.</param>
        public OGGStreamPlayback(string audioFilePath, bool repeat, bool cacheStream)
            : base(audioFilePath, repeat, cacheStream) { }

        /// <summary>
        /// Creates a new OGGStreamPlayback instance.
        /// </summary>
        /// <param name="audioFilePath">The file path of the audio file loaded for playback.</param>
        /// <param name="repeat">Determines that the stream player will start playback from the beginning or not.</param>
        /// <param name="cacheStream">Determines that the stream file is loaded into the memory or not.</param>
        /// <param name="packetizationTime">The packetization time of the audio stream in millisecond.</param>
        public OGGStreamPlayback(string audioFilePath, bool repeat, bool cacheStream, uint packetizationTime)
            : base(audioFilePath, repeat, cacheStream, packetizationTime) { }

        /// <summary>
        /// Creates a new OGGStreamPlayback instance.
        /// </summary>
        /// <param name="stream">The stream used in playback.</param>
        public OGGStreamPlayback(Stream stream)
            : base(stream) { }

        /// <summary>
        /// Creates a new OGGStreamPlayback instance.
        /// </summary>
        /// <param name="stream">The stream used in playback.</param>
        /// <param name="repeat">Determines that the stream player will start playback from the beginning or not.</param>
        /// <param name="cacheStream">Determines that the stream is loaded into the memory or not.</param>
        public OGGStreamPlayback(Stream stream, bool repeat, bool cacheStream)
            : base(stream, repeat, cacheStream) { }

        /// <summary>
        /// Creates a new OGGStreamPlayback instance.
        /// </summary>
        /// <param name="stream">The stream used in playback.</param>
        /// <param name="repeat">Determines that the stream player will start playback from the beginning or not.</param>
        /// <param name="cacheStream">Determines that the stream is loaded into the memory or not.</param>
        /// <param name="packetizationTime">The packetization time of the audio stream in millisecond.</param>
        protected OGGStreamPlayback(Stream stream, bool repeat, bool cacheStream, uint packetizationTime)
            : base(stream, repeat, cacheStream, packetizationTime) { }

        /// <summary>
        /// The whole OGG input is decoded into a wave stream before playback, so memory use grows
        /// with the length of the file.
        /// </summary>
        protected override WaveFileStream LoadReader(Stream stream)
        {
            var oggReader = new OGGVorbisReader();
            oggReader.LoadOGGFile(stream);
            var wavStream = oggReader.ProcessOGGFile();
            // The reader is disposed only after ProcessOGGFile has returned the decoded stream,
            // which the WaveFileReader goes on using.
            oggReader.Dispose();

            return new WaveFileReader(wavStream);
        }
    }
}
