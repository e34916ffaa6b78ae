using System;
using System.Text;
using System.Threading;

namespace Ozeki.Media
{
    /// <summary>
    /// H264 codec
    /// </summary>
    public class CodecH264 : ICodec, IVideoCodecConfigurable, IDisposable
    {

        H264Decoder _decoder;
        H264Encoder _encoder;
        string _fmtp;
        int _cleanedUp;

        /// <summary>
        /// Standard complicant constructor. Instantiates the codec.
        /// </summary>
        public CodecH264(string fmtp = null)
        {
            if (fmtp == null)
            {
                _fmtp = "packetization-mode=1";
            }
            else
            {
                _fmtp = fmtp;
            }
            // The decoder receives the fmtp so it follows the negotiated packetization mode; the
            // encoder takes no fmtp.
            _decoder = new H264Decoder(_fmtp);
            _encoder = new H264Encoder();
        }

        ~CodecH264()
        {
            // Runs on the finalizer thread, so CleanUp must tolerate running after or concurrently
            // with Dispose.
            CleanUp();
        }

        /// <summary>
        /// Encode data
        /// </summary>
        /// <param name="data">Data to encode.</param>
        /// <returns>Encoded data.</returns>
        public byte[] Encode(byte[] data)
        {
            return _encoder.Encode(data);
        }

        /// <summary>
        /// Decode data
        /// </summary>
        /// <param name="data">Data to decode.</param>
        /// <returns>Decoded data.</returns>
        public byte[] Decode(byte[] data)
        {
            return _decoder.Decode(data);
        }

        /// <summary>
        /// Gets target bitrate of the codec.
        /// </summary>
        public int Bitrate { get { return 16; } }

        /// <summary>
        /// Contains string description of the codec.
        /// </summary>
        public String Description { get { return "H.264"; } }

        /// <summary>
        /// Sample rate of the codec. Depends on the media type of the codec.
        /// </summary>
        public int SampleRate { get { return 90000; } }

        /// <summary>
        /// Payload type of the codec.
        /// </summary>
        public CodecPayloadType PayloadType { get { return CodecPayloadType.H264; } }

        /// <summary>
        /// Media type of the codec
        /// </summary>
        public MediaType MediaType { get { return MediaType.VIDEO; } }

        /// <summary>
        /// Encoding name of the codec.
        /// </summary>
        public string EncodingName { get { return "H264"; } }

        /// <summary>
        /// Number of channels
        /// </summary>
        public int Channels { get { return 1; } }

        /// <summary>
        /// Default packetization time for the codec
        /// </summary>
        public int PacketizationTime { get { return 20; } }

        public string GetFmtp() { return _fmtp; }

        public void Dispose()
        {
            CleanUp();
            // After releasing the native resources the finalizer has nothing left to do, so it is
            // skipped.
            GC.SuppressFinalize(this);
        }

        private void CleanUp()
        {
            // Atomic exchange lets only the first caller release resources, even if Dispose and
            // the finalizer or two threads race; later calls return at once.
            if (Interlocked.Exchange(ref _cleanedUp, 1) != 0)
            {
                return;
            }
            if (_decoder != null)
            {
                _decoder.Dispose();
            }
            if (_encoder != null)
            {
                _encoder.Dispose();
            }
        }

        public bool SetEncoderConfig(int width, int height, double frameRate, double bitsPerPixel)
        {
            // The bitsPerPixel argument does not affect the settings; quality is always High.
            H264EncoderInitParams initParams = new H264EncoderInitParams(width, height, frameRate, VideoQuality.High);
            // Profile and level are carried over from the current encoder so reinitialising for a
            // new size or frame rate keeps them.
            initParams.Profile = _encoder.Profile;
            initParams.Level = _encoder.Level;
            return _encoder.Init(initParams);
        }

        public VideoCodecConfig GetEncoderConfig()
        {
            return new VideoCodecConfig(_encoder.CurrentWidth, _encoder.CurrentHeight, _encoder.FrameRate);
        }

        public void SetDecoderConfig(int width, int height, double frameRate)
        {
        }

        public VideoCodecConfig GetDecoderConfig()
        {
            return new VideoCodecConfig(_decoder.CurrentWidth, _decoder.CurrentHeight, _decoder.CurrentFramerate);
        }
    }
}
