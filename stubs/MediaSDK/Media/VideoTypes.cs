// Stand-in for the absent media SDK: video codec kinds, qualities and the video codec contracts.
using System;

namespace Ozeki.Media
{
    public enum VideoType
    {
        Unknown = 0, Uncompressed, UncompressedRGB, Bitmap, RAW, RAWBIT24, VIDEO_RGB24, Custom, VideoNone,
        H263, H263_1998, H263_plus, H263p, H264, H265, MJPEG, MP4V_ES, MPEG4, MPEG4_Visual, MPEG4v, VP8
    }

    public enum H264Profile { Baseline = 66, Main = 77, Extended = 88, High = 100 }

    public enum VideoQuality { VeryLow, Low, Medium, High, VeryHigh, DefaultQuality }

    public enum TextOverlayPosition { TopLeft, TopCenter, TopRight, CenterLeft, CenterCenter, CenterRight, BottomLeft, BottomCenter, BottomRight }

    public enum OzEncoderPrototype { Legacy, OzekiFFmpeg }

    /// <summary>What a video decoder learns from the first frame of a stream.</summary>
    public class VideoStreamInfo
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public interface IVideoEncoder : IDisposable
    {
        VideoData Encode(VideoData data);
    }

    public interface IVideoDecoder : IDisposable
    {
        VideoStreamInfo Init(byte[] data);
        VideoData Decode(VideoData data);
    }

    public interface IH264Decoder : IVideoDecoder
    {
        VideoFormat GetFormat();
    }
}
