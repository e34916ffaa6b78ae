/*
 * Describes a video stream by codec, pixel format, size, frame rate, bitrate and encoder
 * prototype, with equality, hashing and a Supports check between formats. All constructors funnel
 * into the five-argument one, which keeps the pixel format only for uncompressed video and takes
 * width and height only from a resolution that is set and has no zero side. Equals, GetHashCode
 * and == agree on the same six fields; pixel format, palette and the Resolution object itself are
 * left out. Modify builds an adjusted copy.
 */
using System;

namespace Ozeki.Media
{
  public class VideoFormat : IEquatable<VideoFormat>
  {
    private OzColorPalette _palette;

    /// <summary>
    /// A null resolution leaves Width and Height at 0 and Resolution at its default, which Supports
    /// reads as no size given.
    /// </summary>
    public VideoFormat(VideoType codecType)
      : this(codecType, 0, null, 0, OzPixelFormat.RGB24)
    {
    }

    public VideoFormat(VideoType codecType, OzResolution resolution,
      OzPixelFormat pixelFormat = OzPixelFormat.RGB24)
      : this(codecType, 0, resolution, 0, pixelFormat)
    {
    }

    public VideoFormat(VideoType codecType, double maxFrameRate,
      OzResolution resolution,
      OzPixelFormat pixelFormat = OzPixelFormat.RGB24)
      : this(codecType, maxFrameRate, resolution, 0, pixelFormat)
    {
    }

    ///<summary>
    /// Constructor for VideoFormat
    /// Fills Width and Height from resolution.
    /// </summary>
    public VideoFormat(VideoType codecType, double maxFrameRate,
      OzResolution resolution, int maxBitrate, OzPixelFormat pixelFormat = OzPixelFormat.RGB24)
    {
      CodecType = codecType;
      // Compressed codecs always get Unknown, whatever pixel format the caller passed.
      this.PixelFormat = (CodecType == VideoType.Uncompressed) ?
        pixelFormat :
        OzPixelFormat.Unknown;
      _palette = null;
      // Legacy by default; Modify and object initializers overwrite it after construction.
      EncoderPrototype = OzEncoderPrototype.Legacy;

      MaxBitrate = maxBitrate;
      MaxFramerate = maxFrameRate;
      // A resolution with a zero side counts as none: 640x0 leaves Width and Height at 0 and
      // Resolution unset.
      if ((resolution != default(OzResolution)) &&
        (resolution.Width != 0) &&
        (resolution.Height != 0))
      {
        this.Width = resolution.Width;
        this.Height = resolution.Height;
        Resolution = resolution;
      }
    }

    public VideoType CodecType { get; private set; }
    public OzPixelFormat PixelFormat { get; private set; }
    public OzColorPalette IndexPixelPalette
    {
      get
      {
        return this._palette;
      }
      set
      {
        // Assignments under any other pixel format are silently ignored, so the palette stays
        // null.
        if (PixelFormat == OzPixelFormat.RGB32Indexed)
        {
          _palette = value;
        }
      }
    }
    public int Width { get; private set; }
    public int Height { get; private set; }
    public double MaxFramerate { get; private set; }
    public OzResolution Resolution { get; private set; }
    public int MaxBitrate { get; private set; }

    public override bool Equals(object obj)
    {
      // Objects that are not VideoFormat become null through as and compare unequal.
      return this.Equals(obj as VideoFormat);
    }

    /// <summary>
    /// Gets and set the encoder prototype. Encoder prototype defines the supported encode process.
    /// If legacy is selected, it is possible to use custom encoders too.
    /// </summary>
    public OzEncoderPrototype EncoderPrototype { get; set; }

    public bool Equals(VideoFormat other)
    {
      if (other == null)
      {
        return false;
      }
      // Frame rates are compared exactly as doubles, so 29.97 and 30 differ.
      return ((CodecType == other.CodecType &&
        Width == other.Width &&
        Height == other.Height &&
        MaxFramerate == other.MaxFramerate &&
        MaxBitrate == other.MaxBitrate &&
        EncoderPrototype == other.EncoderPrototype));
    }

    /// <summary>
    /// Returns true if this instance of VideoFormat supports the other format definition
    /// </summary>
    public virtual bool Supports(VideoFormat format)
    {
      // The argument is checked against this instance's limits, and the codec must match exactly.
      if (format.CodecType != CodecType)
      {
        return false;
      }
      // A requested size cannot be met by an instance that has none.
      if ((format.Resolution != default(OzResolution)) &&
        (Resolution == default(OzResolution)))
      {
        return false;
      }
      // With both sizes set, the check fails when the argument's GetPixels is smaller than this
      // instance's.
      if ((format.Resolution != default(OzResolution)) && (Resolution != default(OzResolution)) &&
        (format.Resolution.GetPixels() < Resolution.GetPixels()))
      {
        return false;
      }
      // A zero frame rate or bitrate in the argument means no limit; otherwise it must be at least
      // this instance's value, so 15 fps against this 30 fps returns false.
      if ((format.MaxFramerate != 0) &&
        (format.MaxFramerate < MaxFramerate))
      {
        return false;
      }
      if ((format.MaxBitrate != 0) &&
        (format.MaxBitrate < MaxBitrate))
      {
        return false;
      }
      return true;
    }

    public override int GetHashCode()
    {
      // Formats the same six fields Equals compares, so equal formats get equal hashes.
      return string.Format("{0}{1}{2}{3}{4}{5}", CodecType, Width, Height, MaxFramerate, MaxBitrate, EncoderPrototype).GetHashCode();
    }

    public static bool operator ==(VideoFormat first, VideoFormat second)
    {
      // ReferenceEquals and the is-null tests keep the operator from calling itself; two nulls are
      // equal, one null is not.
      if (object.ReferenceEquals(first, second))
        return true;

      if ((first is null) || (second is null))
        return false;

      return first.Equals(second);
    }

    public static bool operator !=(VideoFormat first, VideoFormat second)
    {
      return !(first == second);
    }

    public override string ToString()
    {
      return string.Format("{0} {1}x{2}@{3}FPS Bitrate {4}",
        CodecType, Width, Height, MaxFramerate, MaxBitrate);
    }

    /// <summary>
    /// Through the constructor a compressed codec still ends up with Unknown pixel format, and a
    /// null or zero-sided resolution leaves the copy without a size.
    /// </summary>
    public virtual VideoFormat Modify(OzResolution resolution, double framerate, int bitrate)
    {
      // Keeps codec, encoder prototype and pixel format, but the palette
      // is not carried over.
      return new VideoFormat(CodecType, framerate, resolution,
          bitrate, PixelFormat)
      {
        EncoderPrototype = this.EncoderPrototype,
      };
    }
  }
}
