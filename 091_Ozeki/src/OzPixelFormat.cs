namespace Ozeki;

/// <summary>
/// Layout of the pixels in a picture or video frame.
/// </summary>
public enum OzPixelFormat
{
	Unknown = 0,

	/// <summary>3 bytes per pixel, blue-green-red order.</summary>
	RGB24,

	/// <summary>4 bytes per pixel.</summary>
	RGB32,

	/// <summary>4 bytes per pixel, palette indexed.</summary>
	RGB32Indexed,

	/// <summary>Planar YUV with 4:2:0 chroma subsampling.</summary>
	YUV420P,

	/// <summary>Bitmap name of RGB24.</summary>
	Format24bppRgb = RGB24,

	/// <summary>Bitmap name of RGB32 with alpha.</summary>
	Format32bppArgb = RGB32,
}
