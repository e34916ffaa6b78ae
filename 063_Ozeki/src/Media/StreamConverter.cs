using System;
using System.IO;
using System.Threading;

namespace Ozeki.Media
{
    /// <summary>
    /// This class used for converting an input stream to an output stream.
    /// </summary>
    public class StreamConverter
    {
        private readonly Stream sourceStream;
        private readonly WaveFormat sourceFormat;
        private readonly Stream destinationStream;
        private readonly WaveFormat destinationFormat;
        private readonly int bufferSize;

        private Thread workerThread;

        /// <summary>
        /// Nofity if the converter is busy, the async converting still running.
        /// </summary>
        public bool IsBusy { get; private set; }

        /// <summary>
        /// Notifies when the conversion of <see cref="StreamConverter"/> has been completed.
        /// </summary>
        public event EventHandler ConversionCompleted;


        /// <summary>
        /// Creates a new instance of <see cref="StreamConverter"/> that takes a source <see cref="Stream"/> and converts
        /// it to the specified destination <see cref="Stream"/>.
        /// </summary>
        /// <param name="sourceStream">The source stream to convert.</param>
        /// <param name="destinationStream">The destination holds the converted stream.</param>
        public StreamConverter(WaveFileReader sourceStream, WaveFileWriter destinationStream)
            : this(sourceStream, sourceStream.Format, destinationStream, destinationStream.Format)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="StreamConverter"/> that takes a source <see cref="Stream"/> and converts
        /// it to the specified destination <see cref="Stream"/>.
        /// </summary>
        /// <param name="sourceStream">The source stream to convert.</param>
        /// <param name="sourceFormat">The format of the source stream.</param>
        /// <param name="destinationStream">The destination holds the converted stream.</param>
        /// <param name="destinationFormat">The format of the destinatio stream.</param>
        StreamConverter(Stream sourceStream, WaveFormat sourceFormat, Stream destinationStream, WaveFormat destinationFormat)
        {
            this.sourceStream = sourceStream;
            this.sourceFormat = sourceFormat;
            this.destinationStream = destinationStream;
            this.destinationFormat = destinationFormat;
            // Each pass reads 1000 source blocks. For example, 16-bit stereo has BlockAlign 4,
            // which gives 4000 bytes.
            bufferSize = 1000 * sourceFormat.BlockAlign;
        }


        /// <summary>
        /// Notifies the ConversionCompleted event.
        /// </summary>
        private void OnConversionCompleted()
        {
            EventHandler handler = ConversionCompleted;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Starts converting asynchronously.
        /// </summary>
        /// <exception cref="InvalidOperationException"> If the converter is busy.</exception>
        public void ConvertAsync()
        {
            if (IsBusy)
            {
                throw new InvalidOperationException("Converter is busy");
            }

            // ConversionCompleted is raised on the worker thread, and only after InternalConvert
            // returns normally.
            workerThread = new Thread(() =>
            {
                InternalConvert();
                OnConversionCompleted();
            });
            workerThread.Start();
        }

        /// <summary>
        /// Starts converting synchronously. The thread that call this method blocked while the convert is running.
        /// </summary>
        /// <exception cref="InvalidOperationException"> If the converter is busy.</exception>
        public void Convert()
        {
            if (IsBusy)
            {
                throw new InvalidOperationException("Converter is busy");
            }

            InternalConvert();
        }

        private void InternalConvert()
        {
            // IsBusy is set only here, once conversion has begun, so it is the flag both entry
            // points check.
            IsBusy = true;
            using (ACMAudioDataConverter newConv = new ACMAudioDataConverter(sourceFormat, destinationFormat))
            {
                // Both streams are rewound, so every conversion starts from the beginning and
                // overwrites the destination from its start.
                sourceStream.Position = 0;
                destinationStream.Position = 0;
                bool streamsConverted = false;

                while (!streamsConverted)
                {
                    byte[] newSource = new byte[bufferSize];
                    int bytesRead = sourceStream.Read(newSource, 0, bufferSize);
                    if (bytesRead == 0)
                    {
                        IsBusy = false;
                        streamsConverted = true;
                        continue;
                    }
                    if (bytesRead < bufferSize)
                    {
                        Array.Resize(ref newSource, bytesRead);
                    }
                    byte[] destinationBuffer = newConv.Convert(newSource);
                    destinationStream.Write(destinationBuffer, 0, destinationBuffer.Length);

                }
            }
        }
    }
}
