/*
 * Static holder whose MenuIcons stays null until Init creates it.
 */
namespace Ozeki
{
    public static class OzFrameworkResources
    {
        public static OzIcon MenuIcons;

        public static void Init()
        {
            MenuIcons = new OzIcon();
        }
    }
}
