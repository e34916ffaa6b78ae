/*
 * Platform-neutral image abstraction; subclasses supply pixel access, resizing, rotation, overlay
 * and saving, and OzImageWrapper creates instances.
 */
namespace Ozeki;

public abstract class OzImage
{
	public abstract void Save(Stream stream, OzImageFormat format);

	public abstract void Save(string filename, OzImageFormat format);

	public abstract void Save(string filename);

	public abstract int Width { get; }

	public abstract int Height { get; }

	public abstract OzColor GetPixel(int x, int y);

	public abstract void SetPixel(int x, int y, OzColor color);

	public abstract void Rotate(float angle);

	public abstract OzImage CreateNewWithOverlay(OzImage overlayImage);

	public abstract OzImage GetThumbnailImage(int width, int height);

	public abstract OzImage Resize(int width, int height);

	public abstract void FillRectangle(OzColor color, OzRectangle rect);

	public abstract Byte[] GetBytes();

	public abstract OzPixelFormat PixelFormat { get; }

	/// <summary>
	/// Dispose is declared directly rather than through IDisposable, so a using statement cannot
	/// wrap an OzImage and it must be called explicitly.
	/// </summary>
	public abstract void Dispose();
}
