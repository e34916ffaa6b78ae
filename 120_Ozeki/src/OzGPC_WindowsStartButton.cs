using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using Ozeki.GUI.Elements;

namespace Ozeki
{
    /// <summary>
    /// Startmenu icon provider
    /// </summary>
    public class OzStartSubMenuIconProvider : OzSubMenuIconProvider
    {
        /// <summary>
        /// Concurrent, because icons may be set while menus are rendering.
        /// </summary>
        ConcurrentDictionary<string, string> _submenuIcons;

        /// <summary>
        /// Sets an explicit icon for a specified submenu.
        /// </summary>
        /// <param name="subMenu">Name of the submenu to explicitly set an icon for.</param>
        /// <param name="iconResource">The icon resource key.</param>
        public void SetExplicitSubmenuIcon(string subMenu, string iconResource)
        {
            // A later call for the same submenu replaces the earlier icon.
            _submenuIcons[subMenu] = iconResource;
        }

        /// <summary>
        /// Constructor of OzStartSubMenuIconProvider
        /// </summary>
        public OzStartSubMenuIconProvider()
        {
            _submenuIcons = new ConcurrentDictionary<string, string>();
        }

        /// <summary>
        /// Gets the icon of a submenu if one has been set explicitly.
        /// </summary>
        public override string GetIconForSubMenu(string subMenuName)
        {
            // Returns an empty string, never null, when no icon has been set.
            if (_submenuIcons.ContainsKey(subMenuName))
                return _submenuIcons[subMenuName];
            else
                return string.Empty;
        }
    }

    /// <summary>
    /// The Windows style submenu item, with the extra css class "startIcon"
    /// that makes the item look like the Start button.
    /// </summary>
    public class OzGPC_WindowsStartButton_Model : OzGPC_SubMenuItem_Model
    {
        /// <summary>
        /// Overrides the GetHTML method in the parent class and adds the
        /// container div and the dropdown windows css classes to the children.
        /// </summary>
        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder res = new StringBuilder();
            res.Append("<li");
            Append(res, Class);
            res.Append(">");

            
            // The data-toggle attribute makes this div open the dropdown below.
            res.Append("<div class='startIcon OzWindowsDropdownToggle' data-toggle='dropdown'>");
            Append(res,Label, req);

            res.Append("</div>");

            res.Append("<div class='dropdown-menu OzWindowsMainDropDiv'>");
            res.Append("<div class='menuBrand'>");
            // The user name is rendered at the top of the dropdown, above the items.
            Append(res, UserName, req);
            res.Append("</div>");
            res.Append("<ul class='dropdown-menu OzWindowsMainDropUp'");
            Append(res, CSS);
            res.Append(">");
            // Renders a copy of the items so the list can change while the HTML is built.
            Append(res, ItemsCopy, req);
            res.Append("</ul></div></li>");
            return res.ToString();
        }
    }
}
