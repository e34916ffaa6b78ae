using System;
using System.Threading;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// DTMF event codec.
    /// </summary>
    internal class DTMFEventCodec : ICodec, ICodecFactory
    {
        /// <summary>
        /// Creates a new DTMF Event Codec.
        /// </summary>
        public DTMFEventCodec()
        { ; }

        #region ICodec Members

        /// <summary>
        /// Encodes an audio frame.
        /// </summary>
        /// <param name="data">Audio frame.</param>
        /// <returns>Encoded audio frame.</returns>
        public byte[] Encode(byte[] data)
        { return data; }

        /// <summary>
        /// Decodes an indocded frame.
        /// </summary>
        /// <param name="data">Encoded audio frame.</param>
        /// <returns>Audio frame.</returns>
        public byte[] Decode(byte[] data)
        { return data; }

        /// <summary>
        /// Returns description of codec.
        /// </summary>
        public string Description
        { get { return "telephone-event"; } }

        /// <summary>
        /// Returns sample rate of codec.
        /// </summary>
        public int SampleRate
        { get { return 8000; } }

        /// <summary>
        /// Returns payload type of codec.
        /// </summary>
        public CodecPayloadType PayloadType
        { get { return (CodecPayloadType)101; } }

        /// <summary>
        /// Returns media type of codec.
        /// </summary>
        public MediaType MediaType
        { get { return MediaType.Audio; } }

        /// <summary>
        /// Returns encoding name of codec.
        /// </summary>
        public string EncodingName
        { get { return "telephone-event"; } }

        /// <summary>
        /// Returns number of channels of codec.
        /// </summary>
        public int Channels
        { get { return 1; } }

        /// <summary>
        /// Returns packetization time of codec.
        /// </summary>
        public int PacketizationTime
        { get { return 20; } }

        /// <summary>
        /// Returns bitrate of codec.
        /// </summary>
        public int Bitrate
        { get { return 16; } }

        /// <summary>
        /// Returns fmtp string of codec.
        /// </summary>
        /// <returns>Null as fmtp (not mandatory)</returns>
        public string GetFmtp()
        { return null; }

        #endregion ICodec Members

        #region ICodecFactory Members

        /// <summary>
        /// Creates a new codec.
        /// </summary>
        /// <returns>The created codec.</returns>
        public ICodec CreateCodec()
        { return this; }

        /// <summary>
        /// Creates a new codec with a specified fmtp string.
        /// </summary>
        /// <param name="fmtpString">Fmtp string that will be parsed and used when creating the codec.</param>
        /// <returns>The created codec.</returns>
        public ICodec CreateCodec(string fmtpString)
        { return this; }

        /// <summary>
        /// Creates a codec description.
        /// </summary>
        /// <returns>The codec description.</returns>
        public CodecDescription CreateDescription()
        { return this.AsCodecDescription(); }

        /// <summary>
        /// Explicit interface implementation that reports the same media type as the public
        /// property, which is always Audio.
        /// </summary>
        MediaType ICodecFactory.GetMediaType()
        {
            return this.MediaType;
        }

        /// <summary>
        /// No fmtp value is advertised for telephone events.
        /// </summary>
        public string GetFmtpValue()
        {
            return null;
        }
        #endregion ICodecFactory Members
    }
    /// <summary>
    /// Describes G722 for negotiation. The bitrate comes from a "bitrate=" fmtp value and falls
    /// back to 64000.
    /// </summary>
    internal class CodecFactoryG722: ICodecFactory
    {
        /// <summary>
        /// Default bitrate, used when there is no fmtp or it has no bitrate key. It is also the
        /// value advertised by GetFmtpValue.
        /// </summary>
        private const int localBitrate = 64000;
        /// <summary>
        /// Payload type.
        /// </summary>
        public CodecPayloadType PayloadType { get { return CodecPayloadType.G722; } }

        /// <summary>
        /// Encoding name.
        /// </summary>
        public string EncodingName { get { return "G722"; } }

        /// <summary>
        /// Creates a new ICodec.
        /// Creates the codec with the default payload type
        /// </summary>
        /// <returns>CodecG722 with default payload type</returns>
        public ICodec CreateCodec()
        {
            return new CodecG722(localBitrate);
        }

        /// <summary>
        /// Creates a new ICodec with specific fmtp(bitrate)
        /// </summary>
        /// <param name="fmtpString">Format parameter string. Should FMTP string contain this value: "bitrate=" payload type will be dynamically changed</param>
        /// <returns>CodecG722 with defined payload type</returns>
        public ICodec CreateCodec(String fmtpString)
        {
            return new CodecG722(ParseFmtp(fmtpString));
        }

        /// <summary>
        /// Creates a new CodecDescription object with default payload type
        /// </summary>
        /// <returns>CodecDescription with known values</returns>
        public CodecDescription CreateDescription()
        {
           // The description advertises an 8000 clock rate, while the codec takes 16 kHz PCM (see
           // EncoderDataSize).
           return new CodecDescription((int)PayloadType, EncodingName, 8000, 1, GetMediaType(), 0, 0, null, null);
        }

        /// <summary>
        /// Returns Audio mediatype
        /// </summary>
        /// <returns></returns>
        public MediaType GetMediaType()
        {
            return MediaType.Audio;
        }

        public string GetFmtpValue()
        {
            return String.Format("bitrate={0}", localBitrate);
        }

        /// <summary>
        /// Splits on '=' and reads only the first two parts. "bitrate=56000" gives 56000. A string
        /// without '=' or with a different key gives 64000. A value that is not a plain integer,
        /// such as "48000;x=1", leaves TryParse at 0, which the CodecG722 constructor rejects with
        /// NotSupportedException.
        /// </summary>
        private int ParseFmtp(string fmtpString)
        {
            string[] split = fmtpString.Split('=');
            if (split.Length < 2)
            {
                return localBitrate;
            }
            if (split[0] == "bitrate")
            {
                int returnValue;
                int.TryParse(split[1], out returnValue);
                return returnValue;
            }
            return localBitrate;
        }
    }

    /// <summary>
    ///     Represents a G722 codec.
    /// </summary>
    public class CodecG722 : IPPCodecBase
    {
        /// <summary>
        ///     Creates a G722 codec.
        /// </summary>
        /// <param name="bitrate">Bitrate of codec. The supported bitrates are 48000, 56000, 64000. Anything that is neither of them will throw an error.</param>
        public CodecG722(int bitrate)
        {
            // Only 48000, 56000 and 64000 are accepted. This check runs before any native instance
            // is created.
            if (bitrate != 64000 && bitrate != 56000 && bitrate != 48000)
            {
                throw new NotSupportedException("Codec G722: Not supported bitrate");
            }

            // Starts non-zero, so anything other than an explicit 0 from the native call counts as
            // failure.
            int status = -1;
            NativeExceptions.Try(() =>
            {
                status = NativeAPI.CreateG722(out instance, bitrate);
            });

            if (status != 0)
            {
                throw new VoIPException(VoIPExceptionSources.CodecInit, "G722 codec initialization has failed.");
            }

            // 16 samples per millisecond times the packetization time times 2 bytes per sample.
            // With a packetization time of 20, that is 640 bytes.
            pcmDataLength = 16 * PacketizationTime * 2;
            Bitrate = bitrate;
        }

        /// <summary>
        /// 640 bytes is 320 16-bit samples, which is 20 ms at 16 kHz.
        /// </summary>
        protected override int EncoderDataSize
        { get { return 16 * 20 * 2; } }

        /// <summary>
        /// 8 bytes per millisecond over 20 ms gives 160 bytes per encoded frame.
        /// </summary>
        protected override int DecoderDataSize
        { get { return 8 * 20; } }

        /// <summary>
        ///     Returns the description of codec.
        /// </summary>
        public override string Description
        { get { return EncodingName; } }

        /// <summary>
        ///     Returns payload type of codec.
        /// </summary>
        public override CodecPayloadType PayloadType
        { get { return CodecPayloadType.G722; } }

        /// <summary>
        ///     Returns encoding name of codec.
        /// </summary>
        public override string EncodingName
        { get { return "G722"; } }

        /// <summary>
        ///     Returns sample rate of codec.
        /// </summary>
        public override int SampleRate
        { get { return 8000; } }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
    /// <summary>
    /// Describes G723. Any fmtp string is ignored and the codec always runs at 6300 bit/s.
    /// </summary>
    internal class CodecFactoryG723: ICodecFactory
    {
        /// <summary>
        /// Payload type.
        /// </summary>
        public CodecPayloadType PayloadType { get { return CodecPayloadType.G723; } }

        /// <summary>
        /// Encoding name.
        /// </summary>
        public string EncodingName { get { return "G723"; } }

        /// <summary>
        /// Creates a new ICodec.
        /// </summary>
        /// <returns>CodecG723.</returns>
        public ICodec CreateCodec()
        {
            // The bitrate argument is overwritten inside CodecG723, so this value only documents
            // the rate.
            return new CodecG723(6300);
        }

        /// <summary>
        /// Creates a new ICodec with specific fmtp string.
        /// </summary>
        /// <param name="fmtpString">Fmtp string</param>
        /// <returns></returns>
        public ICodec CreateCodec(String fmtpString)
        {
            return CreateCodec();
        }

        /// <summary>
        /// Creates CodecDescription
        /// </summary>
        /// <returns>CodecDescription</returns>
        public CodecDescription CreateDescription()
        {
            return new CodecDescription((int)PayloadType, EncodingName, 8000, 1, GetMediaType(), 0, 0, null, null);
        }

        /// <summary>
        /// Returns Audio mediatype
        /// </summary>
        /// <returns></returns>
        public MediaType GetMediaType()
        {
            return MediaType.Audio;
        }

        public string GetFmtpValue()
        {
            return null;
        }
    }

    /// <summary>
    ///     Represents a G723 codec.
    /// </summary>
    public class CodecG723 : IPPCodecBase
    {
        /// <summary>
        ///     Creates a G723 codec.
        /// </summary>
        /// <param name="bitrate">The method has an optional bitrate parameter which is not used, it is for compatibility only.</param>
        public CodecG723(int bitrate)
        {
            // Whatever the caller passes, the native codec and the Bitrate property both get 6300.
            bitrate = 6300;
            if (NativeAPI.CreateG723(out instance, bitrate) != 0)
            {
                throw new VoIPException(VoIPExceptionSources.CodecInit, "G723 codec initialization has failed.");
            }

            Bitrate = bitrate;
        }

        /// <summary>
        /// 480 bytes is 240 16-bit samples, which is 30 ms at 8 kHz. This matches the 30 ms
        /// PacketizationTime below.
        /// </summary>
        protected override int EncoderDataSize
        { get { return 8 * 30 * 2; } }

        protected override int DecoderDataSize
        { get { return 10; } }

        /// <summary>
        ///     Decodes a G723 encoded frame.
        /// </summary>
        /// <param name="data">Data to decode.</param>
        /// <returns>Decoded data.</returns>
        public override byte[] Decode(byte[] data)
        {
            // Frames shorter than 4 bytes are not decoded and yield null.
            if (data.Length < 4)
                return null;

            // The decoder state is shared, so decodes are serialized on decSync.
            lock (decSync)
            {
                return InternalDecode(data);
            }
        }

        /// <summary>
        ///     Returns the description of codec.
        /// </summary>
        public override string Description
        { get { return "G723"; } }

        /// <summary>
        ///     Returns the payload type of codec.
        /// </summary>
        public override CodecPayloadType PayloadType
        { get { return CodecPayloadType.G723; } }

        /// <summary>
        ///     Returns the encoding name of the codec.
        /// </summary>
        public override string EncodingName
        { get { return "G723"; } }

        /// <summary>
        ///     Returns the packetization time of codec.
        /// </summary>
        public override int PacketizationTime
        { get { return 30; } }
    }
    /// <summary>
    /// Describes one G726 rate. PayloadType reports Unknown, but CreateDescription picks the
    /// per-rate payload type from the bitrate.
    /// </summary>
    internal class CodecFactoryG726: ICodecFactory
    {
        int bitrate;
        string encodingName;

        #region ICodec Members

        public string EncodingName { get { return "G726"; } }

        public CodecPayloadType PayloadType { get { return CodecPayloadType.Unknown; } }

        /// <summary>
        /// Only 16000, 24000, 32000 and 40000 are accepted. The encoding name is "G726-" followed
        /// by the rate in kbit/s, e.g. 32000 gives "G726-32".
        /// </summary>
        public CodecFactoryG726(int bitrate)
        {
            switch (bitrate)
            {
                case 16000:
                case 24000:
                case 32000:
                case 40000:
                    this.bitrate = bitrate;
                    switch (bitrate)
                    {
                        case 16000:
                            this.encodingName = "G726-16";
                            break;
                        case 24000:
                            this.encodingName = "G726-24";
                            break;
                        case 32000:
                            this.encodingName = "G726-32";
                            break;
                        case 40000:
                            this.encodingName = "G726-40";
                            break;
                    }
                    break;
                default:
                    throw new NotSupportedException("CodecG726: Not supported bitrate");
            }
        }

        public ICodec CreateCodec()
        {
            return new CodecG726(this.bitrate);
        }

        /// <summary>
        /// The fmtp string is ignored and the rate chosen at construction is used.
        /// </summary>
        public ICodec CreateCodec(string fmtpString)
        {
            return CreateCodec();
        }

        public CodecDescription CreateDescription()
        {
            // Unknown is never kept, because the constructor only admits the four rates handled
            // below.
            CodecPayloadType payloadType = CodecPayloadType.Unknown;
            switch (bitrate)
            {
                case 16000:
                   payloadType = CodecPayloadType.G726_16;
                    break;
                case 24000:
                    payloadType = CodecPayloadType.G726_24;
                    break;
                case 32000:
                    payloadType = CodecPayloadType.G726_32;
                    break;
                case 40000:
                    payloadType = CodecPayloadType.G726_40;
                    break;
            }
            return new CodecDescription((int)payloadType, this.encodingName, 8000, 1, GetMediaType(), 0, 0, null, null);
        }

        public MediaType GetMediaType()
        {
            return MediaType.Audio;
        }


        public string GetFmtpValue()
        {
            return null;
        }
        #endregion
    }

    /// <summary>
    ///     Represents a G726 codec.
    /// </summary>
    public class CodecG726 : IPPCodecBase
    {
        private int bitrate;
        private int frameSize;
        private string encodingName;
        /// <summary>
        /// Creates a G726 codec.
        /// </summary>
        /// <param name="bitrate">Bitrate of codec. Supported bitrates: 16000, 24000, 32000, 40000. Anything that is not an element of this list results an error.</param>
        public CodecG726(int bitrate)
        {
            this.bitrate = bitrate;
            this.Bitrate = bitrate;
            switch (bitrate)
            {
                case 16000:
                case 24000:
                case 32000:
                case 40000:
                    // A native instance is created only for a supported rate. A non-zero status
                    // throws before the frame size is set.
                    if (NativeAPI.CreateG726(out instance, bitrate) != 0)
                    {
                        throw new VoIPException(VoIPExceptionSources.CodecInit, "G726 codec initialization has failed.");
                    }
                    switch (bitrate)
                    {
                        case 16000:
                            this.encodingName = "G726-16";
                            // The decoder frame size is the number of bytes in 10 ms at the given
                            // bitrate, i.e. bitrate / 800. For example, 16000 / 800 = 20, and
                            // 40000 / 800 = 50.
                            this.frameSize = 20;
                            break;

                        case 24000:
                            this.encodingName = "G726-24";
                            this.frameSize = 30;
                            break;

                        case 32000:
                            this.encodingName = "G726-32";
                            this.frameSize = 40;
                            break;

                        case 40000:
                            this.encodingName = "G726-40";
                            this.frameSize = 50;
                            break;
                    }
                    break;
                default:
                    // An unsupported rate throws a plain Exception here, unlike the
                    // NotSupportedException from the factory.
                    throw new Exception("CodecG726: Not supported bitrate");
            }
        }

        /// <summary>
        /// 160 bytes is 80 16-bit samples, which is 10 ms at 8 kHz. This pairs with the 10 ms frame
        /// sizes above.
        /// </summary>
        protected override int EncoderDataSize
        { get { return 8 * 10 * 2; } }

        protected override int DecoderDataSize
        { get { return this.frameSize; } }

        /// <summary>
        ///     Returns the description of codec.
        /// </summary>
        public override string Description
        { get { return EncodingName; } }

        /// <summary>
        ///     Returns the payload type of codec.
        /// </summary>
        public override CodecPayloadType PayloadType
        {
            get
            {
                // Derived from the bitrate given at construction. Unknown is returned only for a
                // rate outside the four supported ones.
                switch (bitrate)
                {
                    case 16000:
                        return CodecPayloadType.G726_16;

                    case 24000:
                        return CodecPayloadType.G726_24;

                    case 32000:
                        return CodecPayloadType.G726_32;

                    case 40000:
                        return CodecPayloadType.G726_40;

                    default:
                        return CodecPayloadType.Unknown;
                }
            }
        }

        /// <summary>
        ///     Returns the encoding name of codec.
        /// </summary>
        public override string EncodingName
        { get { return this.encodingName; } }
    }
    /// <summary>
    /// Describes G728. The fmtp string is ignored.
    /// </summary>
    internal class CodecFactoryG728 : ICodecFactory
    {
        /// <summary>
        /// Payload type.
        /// </summary>
        public CodecPayloadType PayloadType { get { return CodecPayloadType.G728; } }

        /// <summary>
        /// Encoding name.
        /// </summary>
        public string EncodingName { get { return "G728"; } }

        /// <summary>
        /// Creates a new ICodec.
        /// </summary>
        /// <returns>CodecG728.</returns>
        public ICodec CreateCodec()
        {
            return new CodecG728();
        }

        /// <summary>
        /// Creates a new ICodec with specific fmtp string.
        /// </summary>
        /// <param name="fmtpString">Fmtp string</param>
        /// <returns></returns>
        public ICodec CreateCodec(String fmtpString)
        {
            return CreateCodec();
        }

        /// <summary>
        /// Creates CodecDescription
        /// </summary>
        /// <returns>CodecDescription</returns>
        public CodecDescription CreateDescription()
        {
            return new CodecDescription((int)PayloadType, EncodingName, 8000, 1, GetMediaType(), 0, 0, null, null);
        }

        /// <summary>
        /// Returns Audio mediatype
        /// </summary>
        /// <returns></returns>
        public MediaType GetMediaType()
        {
            return MediaType.Audio;
        }

        public string GetFmtpValue()
        {
            return null;
        }
    }

    /// <summary>
    ///     Represents a G728 codec.
    /// </summary>
    public class CodecG728 : IPPCodecBase
    {
        /// <summary>
        ///     Creates a G728 codec.
        /// </summary>
        public CodecG728()
        {
            // Set before the native instance is created, so it is already assigned if creation
            // fails and throws.
            Bitrate = 16000;
            if (NativeAPI.CreateG728(out instance) != 0)
            {
                throw new VoIPException(VoIPExceptionSources.CodecInit, "G728 codec initialization has failed.");
            }
        }

        /// <summary>
        /// 160 bytes of 16-bit PCM is 10 ms at 8 kHz.
        /// </summary>
        protected override int EncoderDataSize
        { get { return 8 * 10 * 2; } }

        /// <summary>
        /// 20 bytes is 10 ms at 16000 bit/s (16000 × 0.01 / 8).
        /// </summary>
        protected override int DecoderDataSize
        { get { return 20; } }

        /// <summary>
        ///     Returns the description of codec.
        /// </summary>
        public override string Description
        { get { return "G728"; } }

        /// <summary>
        ///     Returns the payload type of codec.
        /// </summary>
        public override CodecPayloadType PayloadType
        { get { return CodecPayloadType.G728; } }

        /// <summary>
        ///     Returns the encoding name of the codec.
        /// </summary>
        public override string EncodingName
        { get { return "G728"; } }
    }
    /// <summary>
    /// Describes G729, with "annexb=no" as the fmtp value.
    /// </summary>
    internal class CodecFactoryG729 : ICodecFactory
    {
        /// <summary>
        /// Payload type.
        /// </summary>
        public CodecPayloadType PayloadType { get { return CodecPayloadType.G729; } }

        /// <summary>
        /// Encoding name.
        /// </summary>
        public string EncodingName { get { return "G729"; } }

        /// <summary>
        /// Creates a new ICodec.
        /// </summary>
        /// <returns>CodecG729.</returns>
        public ICodec CreateCodec()
        {
            return new CodecG729();
        }

        /// <summary>
        /// Creates a new ICodec with specific fmtp string.
        /// </summary>
        /// <param name="fmtpString">Fmtp string</param>
        /// <returns></returns>
        public ICodec CreateCodec(String fmtpString)
        {
            return CreateCodec();
        }

        /// <summary>
        /// Creates CodecDescription
        /// </summary>
        /// <returns>CodecDescription</returns>
        public CodecDescription CreateDescription()
        {
            return new CodecDescription((int)PayloadType, EncodingName, 8000, 1, GetMediaType(), 0, 0, null, null);
        }

        /// <summary>
        /// Returns Audio mediatype
        /// </summary>
        /// <returns></returns>
        public MediaType GetMediaType()
        {
            return MediaType.Audio;
        }

        public string GetFmtpValue()
        {
            // Advertises that silence compression is off, matching the codec's own GetFmtp.
            return String.Format("annexb=no");
        }

        public int DefaultPacketizationTime()
        {
            return 20;
        }
    }

    /// <summary>
    ///     Represents a G729 codec.
    /// </summary>
    /// <remarks>
    ///     The G.729 standard also includes silence compression and an averaging frame loss algorithm, but this implementation doesn't support it.
    /// </remarks>
    public class CodecG729 : IPPCodecBase
    {
        /// <summary>
        ///     Creates a G729 codec.
        /// </summary>
        public CodecG729()
        {
            Bitrate = 8000;
            if (NativeAPI.CreateG729(out instance) != 0)
            {
                throw new VoIPException(VoIPExceptionSources.CodecInit, "G729 codec initialization has failed.");
            }
        }

        /// <summary>
        /// 160 bytes of 16-bit PCM is 10 ms at 8 kHz.
        /// </summary>
        protected override int EncoderDataSize
        { get { return 8 * 10 * 2; } }

        /// <summary>
        /// 10 bytes is 10 ms at 8000 bit/s (8000 × 0.01 / 8).
        /// </summary>
        protected override int DecoderDataSize
        { get { return 10; } }


        /// <summary>
        ///     Returns the description of codec.
        /// </summary>
        public override string Description
        { get { return "G729"; } }

        /// <summary>
        ///     Returns the payload type of codec.
        /// </summary>
        public override CodecPayloadType PayloadType
        { get { return CodecPayloadType.G729; } }

        /// <summary>
        ///     Returns the encoding name of codec.
        /// </summary>
        public override string EncodingName
        { get { return "G729"; } }

        /// <summary>
        /// Must stay in step with CodecFactoryG729.GetFmtpValue so the negotiated and actual
        /// parameters agree.
        /// </summary>
        public override string GetFmtp()
        {
            return string.Format("annexb=no");
        }
    }
    /// <summary>
    /// Describes GSM. The fmtp string is ignored.
    /// </summary>
    internal class CodecFactoryGSM: ICodecFactory
    {
        /// <summary>
        /// Payload type.
        /// </summary>
        public CodecPayloadType PayloadType { get { return CodecPayloadType.GSM; } }

        /// <summary>
        /// Encoding name.
        /// </summary>
        public string EncodingName { get { return "GSM"; } }

        /// <summary>
        /// Creates a new ICodec.
        /// </summary>
        /// <returns>CodecGSM.</returns>
        public ICodec CreateCodec()
        {
            return new CodecGSM();
        }

        /// <summary>
        /// Creates a new ICodec with specific fmtp string.
        /// </summary>
        /// <param name="fmtpString">Fmtp string</param>
        /// <returns></returns>
        public ICodec CreateCodec(String fmtpString)
        {
            return CreateCodec();
        }

        /// <summary>
        /// Creates CodecDescription
        /// </summary>
        /// <returns>CodecDescription</returns>
        public CodecDescription CreateDescription()
        {
            return new CodecDescription((int)PayloadType, EncodingName, 8000, 1, GetMediaType(), 0, 0, null, null);
        }

        /// <summary>
        /// Returns Audio mediatype
        /// </summary>
        /// <returns></returns>
        public MediaType GetMediaType()
        {
            return MediaType.Audio;
        }

        public string GetFmtpValue()
        {
            return null;
        }

        public int DefaultPacketizationTime()
        {
            return 20;
        }
    }

    /// <summary>
    ///     Represents a GSM codec.
    /// </summary>
    public class CodecGSM : IPPCodecBase
    {
        private const byte MAGIC_BITS = 13;
        /// <summary>
        ///     Creates a GSM codec.
        /// </summary>
        public CodecGSM()
        {
            Bitrate = 13000;
            if (NativeAPI.CreateGSM(out instance) != 0)
            {
                throw new VoIPException(VoIPExceptionSources.CodecInit, "GSM codec initialization has failed.");
            }
        }

        /// <summary>
        /// 320 bytes is 160 16-bit samples, which is 20 ms at 8 kHz.
        /// </summary>
        protected override int EncoderDataSize
        { get { return 8 * 20 * 2; } }

        /// <summary>
        /// 13000 bit/s over 20 ms is 32.5 bytes, so each frame is rounded up to 33 bytes.
        /// </summary>
        protected override int DecoderDataSize
        { get { return 33; } }

        /// <summary>
        ///     Returns the description of codec.
        /// </summary>
        public override string Description
        { get { return "GSM"; } }

        /// <summary>
        ///     Returns the payload type of codec.
        /// </summary>
        public override CodecPayloadType PayloadType
        { get { return CodecPayloadType.GSM; } }

        /// <summary>
        ///     Returns the encoding name of codec.
        /// </summary>
        public override string EncodingName
        { get { return "GSM"; } }


        /// <summary>
        /// A null result from the base encoder is passed through without marking. Otherwise the
        /// first byte is rewritten in place before returning.
        /// </summary>
        protected override byte[] InternalEncode(byte[] data)
        {
            var encodedData = base.InternalEncode(data);

            if (encodedData == null)
                return null;

            AddMagicBits(encodedData);

            return encodedData;
        }

        private void AddMagicBits(byte[] encodedData)
        {
            // Keeps the low four bits of the first byte and forces the high four bits to 1101. For
            // example, 0x3A becomes 0xDA.
            int first = encodedData[0] & 0b0000_1111 | 0b1101_0000;
            encodedData[0] = (byte)first;
        }

        private void RemoveMagicBits(byte[] encodedData)
        {
            int first = encodedData[0] & 0b0000_1111 | 0b0000_0000;
            encodedData[0] = (byte)first;
        }
    }

    /// <summary>
    /// BaseH263Codec contains common functionality of H263 Codecs
    /// </summary>
    public abstract class BaseH263Codec : ICodec, IVideoCodecConfigurable, IDisposable
    {
        #region Codec Members

        private H263Decoder decoder;
        private H263Encoder encoder;
        private String fmtp;
        private int disposed;

        public abstract string Description { get; }



        public int Bitrate
        { get { return 16; } }


        /// <summary>
        /// Encodes video frame
        /// </summary>
        /// <param name="data">Data array to be encoded</param>
        /// <returns>Encoded video data</returns>
        public virtual byte[] Encode(byte[] data)
        {
            return encoder.Encode(data);
        }

        /// <summary>
        /// Decodes H263 video frame
        /// </summary>
        /// <param name="data">The data array to decode</param>
        /// <returns>The decoded data array</returns>
        public byte[] Decode(byte[] data)
        {
            return decoder.Decode(data);
        }

        /// <summary>
        /// Returns sample rate
        /// </summary>
        public int SampleRate
        { get { return 90000; } }

        /// <summary>
        /// Returns payload type of codec.
        /// </summary>
        public abstract CodecPayloadType PayloadType { get; }

        /// <summary>
        /// Returns media type of codec.
        /// </summary>
        public MediaType MediaType
        { get { return MediaType.Video; } }

        /// <summary>
        /// Returns encoding name of codec.
        /// </summary>
        public abstract string EncodingName { get; }

        /// <summary>
        ///     Returns number of channels of codec.
        /// </summary>
        public int Channels
        { get { return 1; } }

        /// <summary>
        ///     Returns packetization time of codec.
        /// </summary>
        public int PacketizationTime
        { get { return 20; } }


        /// <summary>
        /// Returns fmtp string of codec.
        /// </summary>
        /// <returns>The fmtp string</returns>
        public String GetFmtp()
        {
            return fmtp;
        }

        #endregion Codec Members

        #region IVideoCodecConfigurable Members

/// <summary>
/// Sets up the encoder
/// </summary>
/// <param name="width">Width of input video site</param>
/// <param name="height">Height of input video size</param>
/// <param name="frameRate">Camera FPS</param>
/// <param name="bitsPerPixel"></param>
/// <returns>True if success False otherwise</returns>
        public virtual bool SetEncoderConfig(int width, int height, double frameRate, double bitsPerPixel)
        {
            return this.encoder.Init(width, height, frameRate, bitsPerPixel);
        }

        /// <summary>
        /// Gets a VideoCodecConfig object which stores the encoder attributes
        /// </summary>
        /// <returns>A VideoCodecConfig object which stores the encoder attributes</returns>
        public VideoCodecConfig GetEncoderConfig()
        {
            return new VideoCodecConfig(encoder.CurrentWidth, encoder.CurrentHeight, encoder.FrameRate);
        }

        /// <summary>
        /// Sets up the decoder
        /// </summary>
        /// <param name="width">Width of output video size</param>
        /// <param name="height">Height of output video size</param>
        /// <param name="frameRate">Display FPS</param>
        public void SetDecoderConfig(int width, int height, double frameRate)
        {
            return;
        }

        /// <summary>
        /// Gets a VideoCodecConfig object which stores the decoder attributes
        /// </summary>
        /// <returns>A VideoCodecConfig object which stores the decoder attributes</returns>
        public VideoCodecConfig GetDecoderConfig()
        {
            // Size comes from the decoder, but the frame rate is always reported as 30.
            return new VideoCodecConfig(decoder.CurrentWidth, decoder.CurrentHeight, 30.0);
        }

        #endregion

        #region Disposable Members

        /// <summary>
        ///     Instantiates a new BaseH263Codec
        /// </summary>
        /// <param name="fmtp">Fmtp</param>
        protected BaseH263Codec(VideoType videoType, string fmtp = null)
        {
            // A null fmtp falls back to "QCIF=1;CIF=1", the same value the H263 factories
            // advertise. An empty string is kept as given.
            if(fmtp == null)
            {
                this.fmtp = "QCIF=1;CIF=1";
            }
            else
            {
                this.fmtp = fmtp;
            }
            decoder = new H263Decoder();
            encoder = new H263Encoder(videoType);
        }

        /// <summary>
        /// The finalizer passes false, so the managed encoder and decoder are not touched from the
        /// finalizer thread.
        /// </summary>
        ~BaseH263Codec()
        {
            Dispose(false);
        }

        /// <summary>
        ///     Disposes the BaseH263Codec.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Exchange lets only the first Dispose, from any thread or from the finalizer,
            // continue.
            if (Interlocked.Exchange(ref disposed, 1) != 0)
            {
                return;
            }

            // The encoder and decoder are disposed only on an explicit Dispose.
            if (disposing)
            {
                if (encoder != null)
                    encoder.Dispose();
                if (decoder != null)
                    decoder.Dispose();
            }
        }

        #endregion Disposable Members
    }
    /// <summary>
    /// Describes H263. Unlike the audio factories, it passes the fmtp string through to the codec.
    /// </summary>
    internal class CodecFactoryH263 : ICodecFactory
    {
        /// <summary>
        /// Payload type.
        /// </summary>
        public CodecPayloadType PayloadType { get { return CodecPayloadType.H263; } }

        /// <summary>
        /// Encoding name.
        /// </summary>
        public string EncodingName { get { return "H263"; } }

        /// <summary>
        /// Creates a new ICodec.
        /// </summary>
        /// <returns>CodecH263.</returns>
        public ICodec CreateCodec()
        {
            return new CodecH263();
        }

        /// <summary>
        /// Creates a new ICodec with specific fmtp string.
        /// </summary>
        /// <param name="fmtpString">Fmtp string</param>
        /// <returns></returns>
        public ICodec CreateCodec(String fmtpString)
        {
            return new CodecH263(fmtpString);
        }

        /// <summary>
        /// Creates CodecDescription
        /// </summary>
        /// <returns>CodecDescription</returns>
        public CodecDescription CreateDescription()
        {
            // Video uses a 90000 clock rate, matching the codec's SampleRate.
            return new CodecDescription((int)PayloadType, EncodingName, 90000, 1, GetMediaType(), 0, 0, null, null);
        }

        /// <summary>
        /// Returns Video mediatype
        /// </summary>
        /// <returns></returns>
        public MediaType GetMediaType()
        {
            return MediaType.Video;
        }

        public string GetFmtpValue()
        {
            return "QCIF=1;CIF=1";
        }
    }
    /// <summary>
    /// Describes H263-1998. PayloadType reports Unknown, but the description uses H263_PLUS.
    /// </summary>
    internal class CodecFactoryH263Plus: ICodecFactory
    {
        /// <summary>
        /// Payload Type.
        /// </summary>
        public CodecPayloadType PayloadType { get { return CodecPayloadType.Unknown; } }

        /// <summary>
        /// Encoding name.
        /// </summary>
        public string EncodingName { get { return "H263-1998"; } }

        /// <summary>
        /// Creates a new ICodec
        /// </summary>
        /// <returns>CodecH263Plus</returns>
        public ICodec CreateCodec()
        {
            return new CodecH263Plus();
        }

        /// <summary>
        /// Creates a new ICodec with specific fmtp string.
        /// </summary>
        /// <param name="fmtpString">Fmtp string</param>
        /// <returns></returns>
        public ICodec CreateCodec(String fmtpString)
        {
            return new CodecH263Plus(fmtpString);
        }

        /// <summary>
        /// Creates a new CodecDescription
        /// </summary>
        /// <returns>Codec description</returns>
        public CodecDescription CreateDescription()
        {
            // The payload type is taken from H263_PLUS directly rather than from the PayloadType
            // property, which is Unknown.
            return new CodecDescription((int)CodecPayloadType.H263_PLUS, EncodingName, 90000, 1, GetMediaType(), 0, 0, null, null);
        }

        /// <summary>
        /// Returns Video mediatype
        /// </summary>
        /// <returns></returns>
        public MediaType GetMediaType()
        {
            return MediaType.Video;
        }

        public string GetFmtpValue()
        {
            return "QCIF=1;CIF=1";
        }

        public int DefaultPacketizationTime()
        {
            return 20;
        }
    }

    /// <summary>
    /// CodecH263 is a codec class to encode and decode H263 video frames
    /// </summary>
    public class CodecH263 : BaseH263Codec
    {
        /// <summary>
        /// Create a new codec H263 codec (Payload type 34) 
        /// </summary>
        public CodecH263()
            : base(VideoType.H263)
        {
        }

        /// <summary>
        /// Create a new codec H263 codec (Payload type 34) 
        /// </summary>
        public CodecH263(String fmtp) : base(VideoType.H263, fmtp)
        {
        }

        /// <summary>
        /// Returns Codec Description
        /// </summary>
        public override string Description
        {
            get { return "H263"; }
        }


        /// <summary>
        /// Returns payload type of codec.
        /// </summary>
        public override CodecPayloadType PayloadType
        { get { return CodecPayloadType.H263; } }


        /// <summary>
        /// Returns encoding name of codec.
        /// </summary>
        public override string EncodingName
        { get { return "H263"; } }
    }

    /// <summary>
    /// CodecH263Plus is a codec class to encode and decode H263Plus (RFC4626) video frames
    /// </summary>
    public class CodecH263Plus : BaseH263Codec
    {
        /// <summary>
        /// Create a new H263Plus codec(Payload type chosen by application, but at least 96)
        /// </summary>
        public CodecH263Plus(string fmtp)
            : base(VideoType.H263_1998, fmtp)
        {
        }

        /// <summary>
        /// Create a new H263Plus codec(Payload type chosen by application, but at least 96)
        /// </summary>
        public CodecH263Plus()
            : base(VideoType.H263_1998)
        {
        }


        /// <summary>
        /// Returns Codec Description
        /// </summary>
        public override string Description
        {
            get { return "H.263+ (1998)"; }
        }

        /// <summary>
        /// Returns payload type of codec.
        /// </summary>
        public override CodecPayloadType PayloadType
        { get { return CodecPayloadType.H263_PLUS; } }


        /// <summary>
        /// Returns encoding name of codec.
        /// </summary>
        public override string EncodingName
        { get { return "H263-1998"; } }
    }

}
