/*
 * Holds one static QR image provider that a subclass registers through SetInstance; Instance stays
 * null until then, and callers use Instance.GetQRImage to turn text into an image.
 */
namespace Ozeki;

public abstract class OzQRImageHandler
{
    public static OzQRImageHandler Instance { get; private set; }

    protected static void SetInstance(OzQRImageHandler instance)
    {
        Instance = instance;
    }

    public abstract OzGPC_Image GetQRImage(string text);
}
