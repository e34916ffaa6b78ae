/*
 * Global factory for OzImage objects. Instance stays null until a subclass registers itself with
 * SetInstance, and each later call replaces it; OzImg and OzGPC_Image use Instance directly.
 */
namespace Ozeki;

public abstract class OzImageWrapper
{
	public static OzImageWrapper Instance { get; private set; }

	protected static void SetInstance(OzImageWrapper instance)
	{
		Instance = instance;
	}

	public abstract OzImage CreateImageFromByteArray(byte[] bytes);

	public abstract OzImage CreateImageFromStream(Stream stream);

	public abstract OzImage CreateImageFromFile(string fullpath);

	public abstract OzImage CreateBlankImage(int width, int height);
	public abstract OzImage CreateBlankImage(int width, int height, OzPixelFormat format);
	
	public abstract byte[] ResizeBitmap(object bmp);
	public abstract string ConvertIconToBase64(object image);
}
