using System.Collections.Concurrent;

namespace Ozeki
{
    /// <summary>
    /// The icons of the start menu's submenus, set by name.
    /// </summary>
    public class OzStartSubMenuIconProvider : OzSubMenuIconProvider
    {
        private readonly ConcurrentDictionary<string, string> _icons = new ConcurrentDictionary<string, string>();

        public void SetExplicitSubmenuIcon(string subMenuName, string iconResource)
        {
            if (string.IsNullOrEmpty(subMenuName))
                return;
            _icons[subMenuName] = iconResource;
        }

        /// <summary>
        /// Null for a submenu without an icon of its own.
        /// </summary>
        public override string GetIconForSubMenu(string subMenuName)
        {
            if (string.IsNullOrEmpty(subMenuName))
                return null;
            return _icons.TryGetValue(subMenuName, out string icon) ? icon : null;
        }
    }
}
