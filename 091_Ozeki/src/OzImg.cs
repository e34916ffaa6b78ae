/*
 * Holds an OzImage with its file name and path, and offers loading, saving, resizing and pixel
 * recolouring. Loading tries an embedded resource first, then a file, decompressing if needed. The
 * bytes are decoded through OzImageWrapper.Instance, and the byte-to-stream step is chosen once
 * per process by platform. Resize and Overlay return new OzImg objects, while the recolour and
 * rotate methods change Image in place.
 */
using System.Drawing;

namespace Ozeki;

public class OzImg
{
	public OzImage Image;
	public string Path;
	public string FileName;

	private static OzLogSource _logSource;

	static OzImg()
	{
		_logSource = OzLogSource.Create("OzImg");
		// Picks the byte preprocessor by platform; both variants wrap the array in a MemoryStream.
		if (CyneTraWindows.IsRunningOnUnixLikeSystem())
		{
			PreprocessByteArray = PreProcessByteArray_Mono;
		}
		else
		{
			PreprocessByteArray = PreProcessByteArray_DotNet;
		}
	}

	private delegate MemoryStream PreprocessByteArrayDelegate(byte[] array);

	static PreprocessByteArrayDelegate PreprocessByteArray;

	private static MemoryStream PreProcessByteArray_Mono(byte[] array)
	{
		return new MemoryStream(array);
	}

	private static MemoryStream PreProcessByteArray_DotNet(byte[] array)
	{
		return new MemoryStream(array);
	}

	public OzImg(string filePath)
	{
		FileName = System.IO.Path.GetFileName(filePath);

		// If neither an embedded resource nor a file is found, Image and Path stay null.
		if (CyneTra.LoadResource(filePath, out var rc))
		{
			InitFromResource(rc, filePath);
		}
		else if (CyneTra.LoadResourceFromFile(filePath, out var rc2))
		{
			InitFromResource(rc2, filePath);
		}
	}

	public OzImg(byte[] array)
	{
		InitFromByteArray(array);
	}

	public OzImg(OzImage image)
	{
		Image = image;
	}

	private void InitFromResource(OzEmbeddedResource resource, string filePath)
	{
		// SVG resources are not decoded, so Image and Path stay null for them.
		if (filePath.EndsWith(".svg"))
		{
			return;
		}

		byte[] array;
		if (resource.IsCompressed)
		{
			array = resource.Decompress();
		}
		else
		{
			array = resource.GetRawBytes();
		}

		if (array != null)
		{
			InitFromByteArray(array);
			Path = filePath;
		}
	}

	private void InitFromByteArray(byte[] array)
	{
		var ms = PreprocessByteArray(array);
		Image = OzImageWrapper.Instance.CreateImageFromStream(ms);
	}

	public byte[] ToByteArray(OzImageFormat format = null)
	{
		if (format == null) format = OzImageFormat.Png;
		using (var stream = new MemoryStream())
		{
			Image.Save(stream, format);
			return stream.ToArray();
		}
	}

	public OzImg(OzImage image, string fileName, string path)
	{
		Image = image;
		FileName = fileName;
		Path = path;
	}

	/// <summary>
	/// Saves the image to the given path. If the path is empty or invalid the function log a notice.
	/// </summary>
	/// <param name="path">The path where the image would be saved.</param>
	public void Save(string path)
	{
		// A null image, an empty path or invalid path characters only log a low-level notice.
		// Otherwise the data is written as PNG whatever the extension, and Path is updated.
		if (Image == null || string.IsNullOrEmpty(path) || path.IndexOfAny(System.IO.Path.GetInvalidPathChars()) >= 0)
		{
			OzLogger.Log(_logSource, LogLevel.Low, "The given path is not valid for saving the image!");
			return;
		}

		Image.Save(path, OzImageFormat.Png);
		Path = path;
	}

	public void Save()
	{
		Save(Path);
	}

	public static OzImage ResizeImage(OzImage img, int maxWidth, int maxHeight)
	{
		if (img == null)
		{
			return null;
		}

		if (img.Width <= maxWidth && img.Height <= maxHeight)
		{
			// Returns the same instance, not a copy, when it already fits.
			return img;
		}

		// Keeps the aspect ratio: 400x200 into 100x100 gives width 100 and height 50. For 200x400
		// the first pass gives height 200, which is too tall, so it becomes height 100 and width
		// 50.
		double coef = img.Width / (double)img.Height;
		int newWidth = (maxWidth);
		int newHeight = (int)(newWidth / coef);
		if (newHeight > maxHeight)
		{
			newHeight = maxHeight;
			newWidth = (int)(newHeight * coef);
		}

		return img.GetThumbnailImage(newWidth, newHeight);
	}

	public OzImg Resize(int maxWidth, int maxHeight)
	{
		return new OzImg(ResizeImage(Image, maxWidth, maxHeight), FileName, Path);
	}

	public void ChangeTransparent(OzColor to)
	{
		for (int i = 0; i < Image.Width; i++)
		{
			for (int j = 0; j < Image.Height; j++)
			{
				// Only fully transparent pixels are replaced, with the whole target colour
				// including its alpha.
				if (Image.GetPixel(i, j).A == 0)
				{
					Image.SetPixel(i, j, OzColor.FromArgb(to.A, to.R, to.G, to.B));
				}
			}
		}
	}

	public void ChangeColor(OzColor to)
	{
		for (int i = 0; i < Image.Width; i++)
		{
			for (int j = 0; j < Image.Height; j++)
			{
				var origColor = Image.GetPixel(i, j);
				// Keeps each visible pixel's alpha and replaces only its RGB.
				if (origColor.A != 0)
				{
					Image.SetPixel(i, j, OzColor.FromArgb(origColor.A, to.R, to.G, to.B));
				}
			}
		}
	}

	public void RotateImage(float angle)
	{
		Image.Rotate(angle);
	}

	public OzImg Overlay(byte[] mask)
	{
		var ms = new MemoryStream(mask);
		OzImage img = OzImageWrapper.Instance.CreateImageFromStream(ms);
		ms.Close();
		return Overlay(img);
	}

	private OzImg Overlay(OzImage overlayImage)
	{
		return new OzImg(Image.CreateNewWithOverlay(overlayImage));
	}
}
