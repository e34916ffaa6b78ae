/*
 * Abstract base for getting the OS icon of a file path as an OzImage. A subclass registers itself
 * through SetInstance; until then Instance is null. The constants mirror the Windows shell icon
 * flag and image-list values.
 */
namespace Ozeki
{
    public abstract class OzOSIconResourceProvider
    {
        public static OzOSIconResourceProvider Instance { get; private set; }
        protected static void SetInstance(OzOSIconResourceProvider instance) { Instance = instance; }

        protected OzOSIconResourceProvider() { }

        public const int SHGFI_SMALLICON = 0x1;
        public const int SHGFI_LARGEICON = 0x0;

        public const int SHIL_EXTRALARGE = 0x2;
        public const int SHIL_JUMBO = 0x4;

        public abstract OzImage GetIconResourceFromPath(string filePath, OzOSIconSizeEnum iconSize = OzOSIconSizeEnum.SmallIcon16);
    }
}
