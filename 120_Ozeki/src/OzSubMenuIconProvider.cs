/*
 * Picks a submenu's icon by name; an empty result keeps the existing icon.
 */
namespace Ozeki
{
    public abstract class OzSubMenuIconProvider
    {
        public abstract string GetIconForSubMenu(string subMenuName);
    }
}
