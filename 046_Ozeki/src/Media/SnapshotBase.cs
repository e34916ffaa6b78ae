using System;

namespace Ozeki.Media
{
  /// <summary>
  /// Event payload for one video frame. ToImage returns null here, and derived types supply the
  /// conversion.
  /// </summary>
  public class SnapshotBase : EventArgs
  {
    protected object cachedImage;
    /// <summary>
    /// Camera date time stamp that will appear in the bitmap.
    /// </summary>
    public string DateStamp;
    /// <summary>
    /// Static, so one lock is shared by every snapshot instance and derived type.
    /// </summary>
    protected static readonly object _sync = new object();
    /// <summary>
    /// Gets video data.
    /// </summary>
    public VideoData VideoData { get; private set; }

    public SnapshotBase(VideoData video)
    {
      DateStamp = string.Empty;
      VideoData = video;
    }

    /// <summary>
    /// Converts the the image received into Bitmap.
    /// </summary>
    /// <returns>Image converted into Bitmap</returns>
    public virtual object ToImage() => null;
  }
}
