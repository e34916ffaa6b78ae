using System.IO;

namespace Ozeki.Media
{
    /// <summary>
    /// This class used for converting a stream from mp3 to another supported format.
    /// </summary>
    /// <example>
    /// In this example we convert a mp3 data to 8k, 16bit pcm ulaw data.
    /// <code>
    /// 
    ///		var converter = new Mp3DataConverter(new WaveFormat(8000, 16, 1, AudioCodec.PCMULaw));
    ///		///converting data
    ///		byte[] convertedData = converter.Convert(oldData);
    /// </code>
    /// </example>
    public class Mp3DataConverter
    {
        private readonly WaveFormat destinationFormat;

        /// <summary>
        /// This constructor creates a <see cref="Mp3DataConverter"/> instance for converting mp3 data to 16bit linear pcm
        /// raw data with 44kHz sample rate in mono.
        /// </summary>
        public Mp3DataConverter()
            : this(new WaveFormat())
        {
        }

        /// <summary>
        /// This constructor creates a <see cref="Mp3DataConverter"/> instance for converting mp3 data to the specified 
        /// <see cref="WaveFormat"/>.
        /// </summary>
        /// <param name="destinationFormat">Destination wave format.</param>
        public Mp3DataConverter(WaveFormat destinationFormat)
        {
            this.destinationFormat = destinationFormat;
        }

        /// <summary>
        /// This method performs the conversion of mp3 data to the specified wave foramt.
        /// </summary>
        /// <param name="data">Data to convert.</param>
        /// <returns>Converted data.</returns>
        public byte[] Convert(byte[] data)
        {
            MemoryStream source = new MemoryStream(data);
            MemoryStream target = new MemoryStream();

            // The MP3 is first decoded into a complete in-memory WAV and then converted again. The
            // whole input and both intermediate streams are held in memory.
            NAudioMp3FileReader reader = new NAudioMp3FileReader(source);
            NAudioWaveFileWriter.CreateWaveFile(target, reader);

            // The stream is rewound so the WAV reader starts at the header rather than where the
            // writer stopped.
            target.Position = 0;
            
            // convert to the spec. destination format
            MemoryStream targetMemoryStream = new MemoryStream();
            using (WaveFileReader sourceWaveFileReader = new WaveFileReader(target))
            {
                using (WaveFileWriter targetWaveFileWriter = new WaveFileWriter(destinationFormat, targetMemoryStream))
                {
                    var converter = new StreamConverter(sourceWaveFileReader, targetWaveFileWriter);
                    converter.Convert();
                }
            }

            try
            {
                // MemoryStream.ToArray still works after the stream is closed, so this holds even
                // if disposing the writer closed it.
                return targetMemoryStream.ToArray();
            }
            finally
            {
                targetMemoryStream.Dispose();
            }
        }
    }
}
