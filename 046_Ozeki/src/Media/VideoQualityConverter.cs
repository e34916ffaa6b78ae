/*
 * Extension methods turning a VideoQuality level into bits per pixel and a target bitrate.
 */
namespace Ozeki.Media
{
  public static class VideoQualityConverter
  {
    public static double ConvertToBitsPerPixel(this VideoQuality quality)
    {
      switch (quality)
      {
        case VideoQuality.VeryLow: return 0.02;
        case VideoQuality.Low: return 0.055;
        case VideoQuality.Medium: return 0.100;
        case VideoQuality.High: return 0.14;
        case VideoQuality.VeryHigh: return 0.20;
        // Unlisted values fall back to High's 0.14.
        default: return 0.14;
      }
    }

    public static int ConvertToBitrate(this VideoQuality quality, int width, int height, double frameRate)
    {
      // Pixels per second times bits per pixel, truncated: 640x480 at 30 fps Medium gives 921,600.
      return (int)(width * height * frameRate * ConvertToBitsPerPixel(quality));
    }
  }
}
