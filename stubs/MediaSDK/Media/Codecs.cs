// Stand-in for the absent media SDK: the codec contracts, payload types and codec descriptions, the
// G.711 codecs (real), the wrapper that lets a codec serve the media graph as encoder/decoder, and
// the codec manager base the program's codec list derives from.
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;

namespace Ozeki.Media
{
    public enum CodecPayloadType
    {
        Unknown = -1, PCMU = 0, GSM = 3, G723 = 4, PCMA = 8, G722 = 9, L16 = 11, G728 = 15, G729 = 18, H263 = 34,
        Dynamic = 96, SPEEX = 97, ILBC = 98, H264 = 99, SPEEX16 = 100, H263_PLUS = 102, L16_8K = 103,
        G726_16 = 104, G726_24 = 105, G726_32 = 106, G726_40 = 107, SPEEX32 = 108, MP4V_ES = 109, MPEG4 = 110,
        MPEG4_AAC = 111, Opus = 120
    }

    public interface ICodec
    {
        byte[] Encode(byte[] data);
        byte[] Decode(byte[] data);
        string Description { get; }
        int SampleRate { get; }
        CodecPayloadType PayloadType { get; }
        MediaType MediaType { get; }
        string EncodingName { get; }
        int Channels { get; }
        int PacketizationTime { get; }
        int Bitrate { get; }
        string GetFmtp();
    }

    public interface ICodecWithConf
    {
        string Conf { get; }
    }

    public interface ICodecFactory
    {
        CodecPayloadType PayloadType { get; }
        string EncodingName { get; }
        ICodec CreateCodec();
        ICodec CreateCodec(string fmtpString);
        CodecDescription CreateDescription();
        MediaType GetMediaType();
        string GetFmtpValue();
    }

    /// <summary>What a codec offers in SDP: payload type, name, clock rate, channels and format parameters.</summary>
    public class CodecDescription
    {
        public CodecDescription(int payloadType, string encodingName, int clockRate, int channels, MediaType mediaType,
            int bitrate = 0, int packetizationTime = 0, string fmtp = null, string description = null)
        {
            PayloadType = payloadType;
            EncodingName = encodingName;
            ClockRate = clockRate;
            Channels = channels;
            MediaType = mediaType;
            Bitrate = bitrate;
            PacketizationTime = packetizationTime;
            Fmtp = fmtp;
            Description = description;
        }

        public CodecDescription(CodecPayloadType payloadType, string encodingName, int clockRate, int channels, MediaType mediaType)
            : this((int)payloadType, encodingName, clockRate, channels, mediaType)
        {
        }

        public int PayloadType { get; private set; }
        public string EncodingName { get; private set; }
        public int ClockRate { get; private set; }
        public int Channels { get; private set; }
        public MediaType MediaType { get; private set; }
        public int Bitrate { get; private set; }
        public int PacketizationTime { get; private set; }
        public string Fmtp { get; private set; }
        public string Description { get; private set; }

        public override string ToString() => PayloadType + " " + EncodingName + "/" + ClockRate;
    }

    public static class CodecExtensions
    {
        public static CodecDescription AsCodecDescription(this ICodec codec)
        {
            return new CodecDescription((int)codec.PayloadType, codec.EncodingName, codec.SampleRate, codec.Channels, codec.MediaType,
                codec.Bitrate, codec.PacketizationTime, codec.GetFmtp(), codec.Description);
        }
    }

    public static class ExAudioFormat
    {
        public static int GetAudioCodecBitrate(AudioFormat format) => format.AudioCodecBitrate;
    }

    /// <summary>G.711 (ITU-T) companding of 16-bit little-endian PCM at 8 kHz: one byte per sample.</summary>
    public abstract class CodecG711 : ICodec, ICodecFactory
    {
        public byte[] Encode(byte[] data)
        {
            var output = new byte[data.Length / 2];
            for (int i = 0; i < output.Length; i++)
                output[i] = EncodeSample((short)(data[2 * i] | data[2 * i + 1] << 8));
            return output;
        }

        public byte[] Decode(byte[] data)
        {
            var output = new byte[data.Length * 2];
            for (int i = 0; i < data.Length; i++)
            {
                short sample = DecodeSample(data[i]);
                output[2 * i] = (byte)sample;
                output[2 * i + 1] = (byte)(sample >> 8);
            }
            return output;
        }

        protected abstract byte EncodeSample(short sample);
        protected abstract short DecodeSample(byte code);

        public abstract string EncodingName { get; }
        public abstract CodecPayloadType PayloadType { get; }
        public string Description => EncodingName;
        public int SampleRate => 8000;
        public MediaType MediaType => MediaType.Audio;
        public int Channels => 1;
        public int PacketizationTime => 20;
        public int Bitrate => 64000;
        public string GetFmtp() => null;

        public ICodec CreateCodec() => (ICodec)Activator.CreateInstance(GetType());
        public ICodec CreateCodec(string fmtpString) => CreateCodec();
        public CodecDescription CreateDescription() => new CodecDescription((int)PayloadType, EncodingName, 8000, 1, MediaType.Audio, 0, 0, null, null);
        public MediaType GetMediaType() => MediaType.Audio;
        public string GetFmtpValue() => null;
    }

    public class CodecG711uLaw : CodecG711
    {
        public override string EncodingName => "PCMU";
        public override CodecPayloadType PayloadType => CodecPayloadType.PCMU;

        protected override byte EncodeSample(short sample)
        {
            const int bias = 0x84, clip = 32635;
            int sign = (sample >> 8) & 0x80;
            int magnitude = sign != 0 ? -sample : sample;
            if (magnitude > clip)
                magnitude = clip;
            magnitude += bias;
            int exponent = 7;
            for (int mask = 0x4000; (magnitude & mask) == 0 && exponent > 0; mask >>= 1)
                exponent--;
            int mantissa = (magnitude >> (exponent + 3)) & 0x0f;
            return (byte)~(sign | exponent << 4 | mantissa);
        }

        protected override short DecodeSample(byte code)
        {
            int u = ~code & 0xff;
            int t = ((u & 0x0f) << 3) + 0x84;
            t <<= (u & 0x70) >> 4;
            return (short)((u & 0x80) != 0 ? 0x84 - t : t - 0x84);
        }
    }

    public class CodecG711ALaw : CodecG711
    {
        public override string EncodingName => "PCMA";
        public override CodecPayloadType PayloadType => CodecPayloadType.PCMA;

        protected override byte EncodeSample(short sample)
        {
            int sign = sample >= 0 ? 0x80 : 0;
            int magnitude = sample >= 0 ? sample : -sample - 1;
            if (magnitude > 32767)
                magnitude = 32767;
            int exponent = 7;
            for (int mask = 0x4000; (magnitude & mask) == 0 && exponent > 0; mask >>= 1)
                exponent--;
            int mantissa = exponent == 0 ? (magnitude >> 4) & 0x0f : (magnitude >> (exponent + 3)) & 0x0f;
            return (byte)((sign | exponent << 4 | mantissa) ^ 0x55);
        }

        protected override short DecodeSample(byte code)
        {
            int a = code ^ 0x55;
            int exponent = (a & 0x70) >> 4;
            int t = (a & 0x0f) << 4;
            t = exponent == 0 ? t + 8 : (t + 0x108) << (exponent - 1);
            return (short)((a & 0x80) != 0 ? t : -t);
        }
    }

    /// <summary>Speex is not at hand (no served package): creating its codec fails like a codec whose library is missing.</summary>
    public class CodecSpeex : ICodec
    {
        public CodecSpeex(int sampleRate)
        {
            throw new VoIPException(VoIPExceptionSources.CodecInit, "Speex codec initialization has failed.");
        }

        /// <summary>
        /// Encode and Decode give null in this stub, where a working Speex codec returns the coded
        /// or decoded frame. No instance can reach them, because the constructor always throws.
        /// </summary>
        public byte[] Encode(byte[] data) => null;
        public byte[] Decode(byte[] data) => null;
        public string Description => "SPEEX";
        public int SampleRate => 8000;
        public CodecPayloadType PayloadType => CodecPayloadType.SPEEX;
        public MediaType MediaType => MediaType.Audio;
        public string EncodingName => "SPEEX";
        public int Channels => 1;
        public int PacketizationTime => 20;
        public int Bitrate => 0;
        public string GetFmtp() => null;
    }

    /// <summary>Lets a codec serve the media graph: encodes PCM into the codec's format, or decodes it back to PCM.</summary>
    public class AudioCodeWrapper : IAudioEncoder, IAudioDecoder
    {
        private readonly ICodec _codec;
        private readonly AudioFormat _format;

        public AudioCodeWrapper(ICodec codec, AudioFormat format)
        {
            _codec = codec;
            _format = format;
        }

        public AudioFormat GetInputFormat()
        {
            return new AudioFormat(_codec.SampleRate, _codec.Channels, 16, _format.PacketizationTime);
        }

        public AudioFormat GetOutputFormat() => _format;

        public AudioData Encode(AudioData data)
        {
            byte[] encoded = _codec.Encode(data.Data);
            return encoded == null ? null : new AudioData(_format, encoded, data.Timestamp);
        }

        public AudioData Decode(AudioData data)
        {
            byte[] decoded = _codec.Decode(data.Data);
            return decoded == null ? null : new AudioData(_format, decoded, data.Timestamp);
        }

        public void Dispose()
        {
            (_codec as IDisposable)?.Dispose();
        }
    }

    public interface ICodecFactoryManager
    {
        ICodecFactory GetCodecFactory(int payloadType);
        IEnumerable<int> GetEnabledCodecs();
    }

    /// <summary>Holds the codec factories by payload type and which of them are enabled.</summary>
    public abstract partial class SelectableCodecManagerWrapper : ICodecFactoryManager
    {
        private readonly Dictionary<int, ICodecFactory> _factories = new Dictionary<int, ICodecFactory>();
        private readonly List<int> _enabled = new List<int>();

        protected void AddCodecFactory(int payloadType, ICodecFactory factory)
        {
            _factories[payloadType] = factory;
        }

        public void EnableCodec(int payloadType)
        {
            if (_factories.ContainsKey(payloadType) && !_enabled.Contains(payloadType))
                _enabled.Add(payloadType);
        }

        public ICodecFactory GetCodecFactory(int payloadType)
        {
            _factories.TryGetValue(payloadType, out var factory);
            return factory;
        }

        public IEnumerable<int> GetEnabledCodecs() => _enabled.ToList();
    }
}
