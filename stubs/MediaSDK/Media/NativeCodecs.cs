// Stand-in for the absent media SDK: the types of the native media library's interface, the native
// codec entry (the library is not at hand: its codecs report failure), the Opus encoder/decoder
// (done by the served Concentus package) and the native video codecs (no frames without the library).
using System;
using System.Runtime.InteropServices;
using Concentus;
using Concentus.Enums;
using Ozeki.Common;

namespace Ozeki.Common
{
    public enum OzNativeCodec { CODEC_NONE = 0, CODEC_OPUS = 1, OPUS = 1, CODEC_ID_VP8 = 2, VP8 = 2 }

    public enum OzNativeLogLevel { None = 0, Error, Warning, Info, Debug }

    public static class CommonNativeDelegates
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ManagedLoggerDelegate(int level, [MarshalAs(UnmanagedType.LPStr)] string message);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int FFMPEGWriteDelegate(IntPtr opaque, IntPtr buffer, int size);
    }

    /// <summary>One capture format of a video device.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct capability
    {
        public int width;
        public int height;
        public int pixelformat;
        public int fps_numerator;
        public int fps_denominator;
    }

    public enum LinuxErrorCode
    {
        SUCCESS = 0, Success = 0, EPERM = 1, ENOENT, ESRCH, EINTR, EIO, ENXIO, E2BIG, ENOEXEC, EBADF, ECHILD, EAGAIN, ENOMEM,
        EACCES, EFAULT, ENOTBLK, EBUSY, EEXIST, EXDEV, ENODEV, ENOTDIR, EISDIR, EINVAL, ENFILE, EMFILE, ENOTTY, ETXTBSY,
        EFBIG, ENOSPC, ESPIPE, EROFS, EMLINK, EPIPE, EDOM, ERANGE,
        NODEVICE = 1000, CANNOTIDENTIFY, CAPTURENOTSUPPORTED, STREAMINGNOTSUPPORTED, MAPFAILED, OUTOFMEMORY,
        INSUFFICIENTBUFFERSIZE, BGR24NOTSUPPORTED
    }

}

namespace Ozeki.Media
{
    /// <summary>
    /// The native codec entry. The native media library is not at hand, so every codec it would make
    /// reports failure (non-zero status, null instance) and its callers take their own failure paths.
    /// </summary>
    public static partial class NativeAPI
    {
        private const int Failed = -1;

        public static int CreateG722(out IntPtr instance, int bitrate) { instance = IntPtr.Zero; return Failed; }
        public static int CreateG723(out IntPtr instance, int bitrate) { instance = IntPtr.Zero; return Failed; }
        public static int CreateG726(out IntPtr instance, int bitrate) { instance = IntPtr.Zero; return Failed; }
        public static int CreateG728(out IntPtr instance) { instance = IntPtr.Zero; return Failed; }
        public static int CreateG729(out IntPtr instance) { instance = IntPtr.Zero; return Failed; }
        public static int CreateGSM(out IntPtr instance) { instance = IntPtr.Zero; return Failed; }
        public static void ReleaseSpeechCodec(IntPtr instance) { }

        public static int SpeechCodecEncode(IntPtr instance, byte[] data, int length, out IntPtr output, out int outputLength)
        {
            output = IntPtr.Zero; outputLength = 0; return Failed;
        }

        public static int SpeechCodecDecode(IntPtr instance, byte[] data, int length, out IntPtr output, out int outputLength)
        {
            output = IntPtr.Zero; outputLength = 0; return Failed;
        }

        public static int CreateiLBCCodec(out IntPtr instance, int mode) { instance = IntPtr.Zero; return Failed; }
        public static int ILBCEncode(IntPtr instance, short[] pcm, out IntPtr output) { output = IntPtr.Zero; return 0; }
        public static int ILBCDecode(IntPtr instance, byte[] data, int length, out IntPtr output) { output = IntPtr.Zero; return 0; }
        public static void ReleaseiLBCCodec(IntPtr instance) { }

        public static IntPtr CreateMPEG4Decoder() => IntPtr.Zero;
        public static StatusCode MPEG4DecoderInit(IntPtr instance, byte[] data, out VideoStreamInfo streamInfo, VideoCodecInfo codec)
        {
            streamInfo = new VideoStreamInfo(); return StatusCode.FAILED;
        }
        public static StatusCode MPEG4Decode(IntPtr instance, byte[] data, int length, out VideoPacket packet)
        {
            packet = default; return StatusCode.FAILED;
        }
        public static void ReleaseMPEG4Decoder(IntPtr instance) { }

        public static IntPtr CreateAACAudioDecoder() => IntPtr.Zero;
        public static int AACAudioDecoderInit(IntPtr instance, int channels, int bitsPerSample, int sampleRate, byte[] conf) => Failed;
        public static int AACAudioDecode(IntPtr instance, byte[] data, int length, out IntPtr output, out int outputLength)
        {
            output = IntPtr.Zero; outputLength = 0; return Failed;
        }
        public static void ReleaseAACAudioDecoder(IntPtr instance) { }
    }

    /// <summary>Opus encoder on 16-bit PCM: one 20 ms frame in, one Opus packet out (Concentus).</summary>
    public class OzNativeAudioEncoder : IDisposable
    {
        private readonly int _bitrate, _channels, _sampleRate;
        private IOpusEncoder _encoder;

        public OzNativeAudioEncoder(OzNativeCodec codec, int bitrate, int srcChannels, int dstChannels, int srcSampleRate, int dstSampleRate)
        {
            _bitrate = bitrate;
            _channels = srcChannels;
            _sampleRate = srcSampleRate;
        }

        public int Init()
        {
            try
            {
                _encoder = OpusCodecFactory.CreateEncoder(_sampleRate, _channels, OpusApplication.OPUS_APPLICATION_VOIP);
                if (_bitrate > 0)
                    _encoder.Bitrate = _bitrate;
                return 0;
            }
            catch
            {
                return -1;
            }
        }

        public byte[] Encode(byte[] data)
        {
            short[] pcm = Converters.ToShortArray(data);
            int frameSize = pcm.Length / _channels;
            var packet = new byte[4000];
            int length = _encoder.Encode(pcm, frameSize, packet, packet.Length);
            if (length <= 0)
                return null;
            Array.Resize(ref packet, length);
            return packet;
        }

        public void Dispose()
        {
            (_encoder as IDisposable)?.Dispose();
        }
    }

    /// <summary>Opus decoder to 16-bit PCM (Concentus).</summary>
    public class OzNativeAudioDecoder : IDisposable
    {
        private readonly int _channels, _sampleRate;
        private IOpusDecoder _decoder;

        public OzNativeAudioDecoder(OzNativeCodec codec, int channels, int sampleRate, int bitrate)
        {
            _channels = channels;
            _sampleRate = sampleRate;
        }

        public int Init()
        {
            try
            {
                _decoder = OpusCodecFactory.CreateDecoder(_sampleRate, _channels);
                return 0;
            }
            catch
            {
                return -1;
            }
        }

        public byte[] Decode(byte[] data)
        {
            int maxFrame = _sampleRate * 120 / 1000;
            var pcm = new short[maxFrame * _channels];
            int samples = _decoder.Decode(data, pcm, maxFrame);
            if (samples <= 0)
                return null;
            Array.Resize(ref pcm, samples * _channels);
            return Converters.ToByteArray(pcm);
        }

        public void Dispose()
        {
            (_decoder as IDisposable)?.Dispose();
        }
    }

    /// <summary>Settings handed to a native video decoder.</summary>
    public class VideoCodecInfo
    {
        public int CodecId { get; set; }
    }

    public static class CodecInfoHelper
    {
        public static VideoCodecInfo CreateDefaultCodecInfo(int codecId) => new VideoCodecInfo { CodecId = codecId };
    }

    public class VideoCodecConfig
    {
        public VideoCodecConfig(int width, int height, double frameRate)
        {
            Width = width;
            Height = height;
            FrameRate = frameRate;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public double FrameRate { get; private set; }
    }

    public interface IVideoCodecConfigurable
    {
        bool SetEncoderConfig(int width, int height, double frameRate, double bitsPerPixel);
        VideoCodecConfig GetEncoderConfig();
        void SetDecoderConfig(int width, int height, double frameRate);
        VideoCodecConfig GetDecoderConfig();
    }

    public class H264EncoderInitParams
    {
        public H264EncoderInitParams(int width, int height, double frameRate, int bitrate)
        {
            Width = width; Height = height; FrameRate = frameRate; Bitrate = bitrate;
        }

        public H264EncoderInitParams(int width, int height, double frameRate, VideoQuality quality) : this(width, height, frameRate, 0)
        {
            Quality = quality;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public double FrameRate { get; private set; }
        public int Bitrate { get; private set; }
        public VideoQuality Quality { get; private set; }
        public H264Profile Profile { get; set; } = H264Profile.Baseline;
        public int Level { get; set; } = 31;
    }

    /// <summary>Native video codecs: without the native library they take no settings and give no frames.</summary>
    public abstract class NativeVideoCodecBase : IDisposable
    {
        public int CurrentWidth { get; protected set; }
        public int CurrentHeight { get; protected set; }
        public double FrameRate { get; protected set; }
        public double CurrentFramerate => FrameRate;
        public byte[] Encode(byte[] data) => null;
        public byte[] Decode(byte[] data) => null;
        public VideoData Encode(VideoData data) => null;
        public VideoData Decode(VideoData data) => null;
        public VideoStreamInfo Init(byte[] data) => null;
        public void Dispose() { }
    }

    public class H263Encoder : NativeVideoCodecBase, IVideoEncoder
    {
        public H263Encoder(VideoType videoType) { }
        public bool Init(int width, int height, double frameRate, double bitsPerPixel) => false;
    }

    public class H263Decoder : NativeVideoCodecBase, IVideoDecoder
    {
    }

    public class H264Encoder : NativeVideoCodecBase, IVideoEncoder
    {
        public H264Encoder(OzEncoderPrototype prototype = OzEncoderPrototype.Legacy) { }
        public H264Profile Profile => H264Profile.Baseline;
        public int Level => 31;
        public bool Init(H264EncoderInitParams initParams) => false;
    }

    public class H264Decoder : NativeVideoCodecBase, IH264Decoder
    {
        public H264Decoder(string fmtp = "") { }
        public VideoFormat GetFormat() => new VideoFormat(VideoType.H264);
    }
}

namespace Ozeki.Media
{
    /// <summary>
    /// The Windows audio compression manager's conversion stream. There is no such manager here, so a
    /// stream cannot be opened and the ACM converters fail at creation.
    /// </summary>
    public class ACMStream : IDisposable
    {
        /// <summary>
        /// This stub's constructor throws on every platform, Windows included, so no instance is
        /// ever made; on Windows the audio compression manager itself does exist and can open
        /// conversion streams.
        /// </summary>
        public ACMStream(WaveFormat sourceFormat, WaveFormat destinationFormat)
        {
            throw new PlatformNotSupportedException("The audio compression manager is available on Windows only.");
        }

        public byte[] SourceBuffer { get; } = Array.Empty<byte>();
        public byte[] DestBuffer { get; } = Array.Empty<byte>();
        public int SourceToDest(int source) => source;
        public int DestToSource(int dest) => dest;
        public int Convert(int bytesToConvert, out int sourceBytesConverted) { sourceBytesConverted = 0; return 0; }
        public void Dispose() { }
    }
}
