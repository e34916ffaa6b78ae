/*
 * Pairs video bytes and a timestamp, stored through MediaData as Video, with their VideoFormat.
 */
namespace Ozeki.Media
{
  public class VideoData : MediaData
  {
    public VideoFormat Format { get; set; }

    public VideoData(VideoFormat format, byte[] data, uint timestamp):
      base(MediaType.Video, timestamp, data)
    {
      Format = format;
    }
  }
}
