// Stand-in for the absent media SDK: audio formats and audio data the media code passes between
// senders, receivers, codecs and converters.
using System;

namespace Ozeki.Media
{
    public enum AudioType
    {
        PCM = -2, Unknown = -1,
        PCMU = 0, PREF_0 = 3, G723 = 4, PCMA = 8, G722 = 9, L16 = 11, G728 = 15, G729 = 18,
        NONE = 200, MPEG4_AAC, PREF_96, ILBC_20, ILBC_30, PREF_99, NELLY_8,
        G726_16, G726_24, G726_32, G726_40, SPEEX_32K, OPUS_20, OPUS
    }

    public enum AudioConverterType { DMO, ACM, Speex, OzNative }

    public enum MediaType { Audio = 0, Video = 1, AUDIO = 0, VIDEO = 1, PCMU = 2 }

    public enum AudioCodec { PCM = 1, PCMALaw = 6, PCMULaw = 7 }

    /// <summary>The format of an audio stream: codec, sample rate, channels, bits and packet time.</summary>
    public class AudioFormat : IEquatable<AudioFormat>
    {
        public AudioFormat(int sampleRate = 8000, int channels = 1, int bitRate = 16, int packetizationTime = 20)
        {
            AudioCodecType = AudioType.PCM;
            SampleRate = sampleRate;
            Channels = channels;
            BitRate = bitRate;
            PacketizationTime = packetizationTime;
        }

        public AudioFormat(AudioType codecType) : this()
        {
            AudioCodecType = codecType;
        }

        public AudioFormat(int sampleRate, int channels, int bitRate, int packetizationTime, AudioType codecType, int audioCodecBitrate, string mpeg4_aac_conf)
            : this(sampleRate, channels, bitRate, packetizationTime)
        {
            AudioCodecType = codecType;
            AudioCodecBitrate = audioCodecBitrate;
            this.mpeg4_aac_conf = mpeg4_aac_conf;
        }

        public AudioType AudioCodecType { get; set; }
        public int SampleRate { get; set; }
        public int Channels { get; set; }
        public int BitRate { get; set; }
        public int PacketizationTime { get; set; }
        public int AudioCodecBitrate { get; set; }
        public string mpeg4_aac_conf { get; set; }

        /// <summary>Bytes of one packet of PCM in this format.</summary>
        public int GetByteSize() => SampleRate * Channels * (BitRate / 8) * PacketizationTime / 1000;

        public bool Equals(AudioFormat other)
        {
            if (other is null)
                return false;
            return AudioCodecType == other.AudioCodecType && SampleRate == other.SampleRate && Channels == other.Channels &&
                   BitRate == other.BitRate && PacketizationTime == other.PacketizationTime && AudioCodecBitrate == other.AudioCodecBitrate;
        }

        public override bool Equals(object obj) => Equals(obj as AudioFormat);

        public override int GetHashCode() => HashCode.Combine(AudioCodecType, SampleRate, Channels, BitRate, PacketizationTime, AudioCodecBitrate);

        public static bool operator ==(AudioFormat a, AudioFormat b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(AudioFormat a, AudioFormat b) => !(a == b);

        public override string ToString() => AudioCodecType + " " + SampleRate + " Hz " + BitRate + " bit " + Channels + " ch " + PacketizationTime + " ms";
    }

    /// <summary>A piece of audio in a format, with its timestamp.</summary>
    public class AudioData : EventArgs
    {
        public AudioData(AudioFormat format, byte[] data, uint timestamp = 0)
        {
            Format = format;
            Data = data;
            Timestamp = timestamp;
        }

        public AudioFormat Format { get; private set; }
        public byte[] Data { get; private set; }
        public uint Timestamp { get; private set; }
    }

    /// <summary>The PCM layout of audio (sample rate, bits, channels).</summary>
    public class WaveFormat : IEquatable<WaveFormat>
    {
        public WaveFormat(int rate = 8000, int bits = 16, int channels = 1, AudioCodec codec = AudioCodec.PCM)
        {
            SampleRate = rate;
            BitsPerSample = (short)bits;
            Channels = (short)channels;
            Encoding = codec;
            BlockAlign = (short)(Math.Max(1, bits / 8) * channels);
            AverageBytesPerSec = rate * BlockAlign;
        }

        public AudioCodec Encoding { get; private set; }
        public int SampleRate { get; private set; }
        public short BitsPerSample { get; private set; }
        public short Channels { get; private set; }
        public short BlockAlign { get; private set; }
        public int AverageBytesPerSec { get; private set; }

        public bool Equals(WaveFormat other)
        {
            return other is not null && Encoding == other.Encoding && SampleRate == other.SampleRate &&
                   BitsPerSample == other.BitsPerSample && Channels == other.Channels;
        }

        public override bool Equals(object obj) => Equals(obj as WaveFormat);

        public override int GetHashCode() => HashCode.Combine(Encoding, SampleRate, BitsPerSample, Channels);

        public override string ToString() => SampleRate + " Hz " + BitsPerSample + " bit " + Channels + " ch";
    }

    /// <summary>Conversions between the PCM layout and the audio format of the media graph.</summary>
    public static class WaveFormatEx
    {
        public static WaveFormat AsWaveFormat(this AudioFormat format)
        {
            return new WaveFormat(format.SampleRate, format.BitRate, format.Channels);
        }

        public static AudioFormat AsVoIPMediaFormat(this WaveFormat format, int packetizationTime)
        {
            return new AudioFormat(format.SampleRate, format.Channels, format.BitsPerSample, packetizationTime);
        }
    }
}
