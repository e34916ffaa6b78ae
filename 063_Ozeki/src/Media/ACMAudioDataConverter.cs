using System;
using System.IO;

namespace Ozeki.Media
{
    //http://stackoverflow.com/questions/894644/convert-pcm-to-alaw-using-naudio-or-mciwindows-api

    /// <summary>
    /// This class used for converting audio data from one format to another using
    /// the Windows ACM API, Audio Conversion Manager.
    /// </summary>
    /// <example>
    /// This example shows how to create a converter in order to convert a raw audio
    /// from 48k sample/sec to 16k sample/sec.
    /// <code>
    /// using(var converter = new ACMAudioDataConverter(new WaveFormat(48000, 1), new WaveFormat(16000, 1))
    /// {
    ///		//converting new data
    ///     byte[] newData = converter.Convert(oldData);
    /// }
    /// </code>
    /// </example>
    public class ACMAudioDataConverter : IAudioDataConverter, IDisposable
    {
        private readonly ACMStream converter;
        private readonly WaveFormat sourceFormat;
        private readonly WaveFormat destinationFormat;
        private bool disposed;

        public AudioConverterType Type { get { return AudioConverterType.ACM; } }

        public WaveFormat InputFormat { get { return sourceFormat; } }

        public WaveFormat OutputFormat { get { return destinationFormat; } }

        public bool Disposed { get { return disposed; } }

        /// <summary>
        /// Creates a new instance of <see cref="ACMAudioDataConverter"/> utility class.
        /// </summary>
        /// <param name="sourceFormat">Format of the input audio data.</param>
        /// <param name="destinationFormat">The desired format for the output audio data.</param>
        public ACMAudioDataConverter(WaveFormat sourceFormat, WaveFormat destinationFormat)
        {
            converter = new ACMStream(sourceFormat, destinationFormat);
            this.sourceFormat = sourceFormat;
            this.destinationFormat = destinationFormat;
        }

        /// <summary>
        /// The finalizer releases the ACM stream if Dispose was never called.
        /// </summary>
        ~ACMAudioDataConverter()
        {

            Dispose(false);
        }


        /// <summary>
        /// Converts data in the configured source format to the configured destination format.
        /// </summary>
        /// <param name="source">The data to convert.</param>
        /// <returns>The converted data.</returns>
        public byte[] Convert(byte[] source)
        {
            // The output size is fixed from the input length up front. Writing stops when this
            // array is full, so extra output is dropped and any shortfall stays zero.
            byte[] destination = new byte[converter.SourceToDest(source.Length)];
            MemoryStream packetsStream = new MemoryStream(source);
            int writed = 0;

            while (writed < destination.Length)
            {
                // Each pass loads at most one ACM source buffer's worth of data.
                int toLoad = Math.Min(converter.SourceBuffer.Length, destination.Length);

                int read = packetsStream.Read(converter.SourceBuffer, 0, toLoad);

                if (read == 0)
                {
                    break;
                }

                int shift = 0;
                // A partial block is rounded up to a whole block, for example 10 bytes with
                // BlockAlign 4 become 12. The output bytes produced from that padded block are
                // zeroed after the copy.
                if (read % sourceFormat.BlockAlign != 0)
                {
                    read = read - (read % sourceFormat.BlockAlign);
                    read = read + sourceFormat.BlockAlign;
                    shift = converter.SourceToDest(sourceFormat.BlockAlign);
                }

                int convertedLength;
                int size = converter.Convert(read, out convertedLength);

                if (convertedLength < read)
                {
                    // Input that ACM did not consume is rewound, so the next pass reads it again.
                    packetsStream.Position -= (read - convertedLength);
                }

                // Zero output ends the loop, so a codec that stops producing cannot make it spin.
                if (size <= 0)
                {
                    break;
                }

                var needToWrite = destination.Length - writed;
                var toWrite = Math.Min(size, needToWrite);

                if (converter == null || converter.DestBuffer == null)
                {
                    break;
                }

                Array.Copy(converter.DestBuffer, 0, destination, writed, toWrite);
                writed += toWrite;

                if (shift > 0)
                {
                    Array.Clear(destination, writed - shift, shift);
                }
            }


            return destination;
        }

        internal int DestToSource(int dest)
        {
            return converter.DestToSource(dest);
        }

        internal int SourceToDest(int source)
        {
            return converter.SourceToDest(source);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Repeated calls do nothing after the first. Exceptions from releasing the stream are
        /// swallowed, including on the finalizer thread.
        /// </summary>
        private void Dispose(bool disposing)
        {
            try
            {
                if (!disposed)
                {
                    if (converter != null)
                    {
                        converter.Dispose();
                    }
                    disposed = true;
                }
            }
            catch (Exception)
            {
            }


        }
    }
}
