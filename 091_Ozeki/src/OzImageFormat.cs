/*
 * A closed set of image formats, each carrying a display name, an extension without the dot and a
 * MIME type. The private constructor means only these four static instances exist, so formats
 * compare by reference.
 */
namespace Ozeki;

/// <summary>
/// File format of a saved image, named by its usual file extension.
/// </summary>
public sealed class OzImageFormat
{
	public static readonly OzImageFormat Png = new OzImageFormat("Png", "png", "image/png");
	public static readonly OzImageFormat Jpeg = new OzImageFormat("Jpeg", "jpg", "image/jpeg");
	public static readonly OzImageFormat Gif = new OzImageFormat("Gif", "gif", "image/gif");
	public static readonly OzImageFormat Bmp = new OzImageFormat("Bmp", "bmp", "image/bmp");

	private OzImageFormat(string name, string extension, string mimeType)
	{
		Name = name;
		Extension = extension;
		MimeType = mimeType;
	}

	public string Name { get; }

	public string Extension { get; }

	public string MimeType { get; }

	public override string ToString() => Name;
}
