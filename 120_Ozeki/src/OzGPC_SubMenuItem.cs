/*
 * Builds a nested dropdown menu from slash-separated paths, with leaves as link entries and
 * branches as nested instances of this class, all held in the model. ModifyMenuItem walks a path
 * segment by segment: it descends into a branch whose name matches, turns a matching leaf into a
 * branch, or creates the missing segment and retries, until one segment is left, which is added at
 * that level. AddChild turns site-map nodes into such calls. The label row, holding an optional
 * icon, the name and an optional arrow, is what the model renders as the toggle.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_SubMenuItem_Model), "SubMenuItem")]
    public class OzGPC_SubMenuItem : OzGPC, IOzMenuItem
    {
        public enum OzMenuPosition : byte
        {
            Up,
            Down
        }

        /// <summary>
        /// Consulted when a leaf is rebuilt as a branch; a non-empty icon name from it replaces the
        /// leaf's icon.
        /// </summary>
        public OzSubMenuIconProvider SubMenuIconProvider { get; set; }

        public OzMenuPosition Position
        {
            get { return Model.Position; }
            set { Model.Position = value; }
        }

        public OzGPC_SubMenuItem_Model Model
        {
            get { return base.Model as OzGPC_SubMenuItem_Model; }
        }

        /// <summary>
        /// MenuName reads as empty and ignores writes while this is null, as it is after Dispose.
        /// </summary>
        public OzGPC_Label MenuNameLabel;
        public string MenuName 
        {
            get 
            {
                if (MenuNameLabel == null)
                {
                    return string.Empty;
                }
                return MenuNameLabel.Text;
            }
            set
            {
                if (MenuNameLabel != null)
                {
                    MenuNameLabel.Text = value;
                }
            }
        }

        public OzGPC_List MenuNameList
        {
            get { return Model.Label; }
            set { Model.Label = value; }
        }

        public enum MenuItemType : byte
        {
            Item,
            SubMenu
        }

        /// <summary>
        /// Kept so SetIcon can remove the previous icon before inserting a new one.
        /// </summary>
        private OzGPC_Image _icon;

        public string Href { get; set; }

        public string CustomStyle
        {
            get { return Model.Style; }
            set { Model.Style = value; }
        }

        public string OnClickJS
        {
            get { return Model.OnClickJS; }
            set { Model.OnClickJS = value; }
        }

        public override string ToString()
        {
            return MenuName;
        }

        /// <summary>
        /// Returns the given href if there is one; otherwise /?a= plus the URL-encoded node name,
        /// any user part and a no-cache string, placed behind the encoded prefix when that is not
        /// empty. Example: node Logs&amp;u=1 with prefix Admin gives /Admin/?a=Logs&amp;u=1
        /// followed by the no-cache string.
        /// </summary>
        private string createHref(OzGSN child, string itemHref)
        {
            string href = null;
            if (!string.IsNullOrEmpty(itemHref))
            {
                return itemHref;
            }

            string name = child.Name;
            //User prefix
            string user = String.Empty;

            //User
            if (name.Contains('&'))
            {
                // Everything from the first & onward stays unencoded as the user part, so its
                // ampersand still separates query parameters.
                int index = name.IndexOf('&');
                user = name.Substring(index);
                name = name.Substring(0, index);
            }

            href = "/?a=" + CyneTraStrings.UrlEncode(name) + user + CyneTraStrings.NoCacheRandomString();

            string prefix = child.RecursivePrefixBuild();
            if (!string.IsNullOrEmpty(prefix))
            {
                prefix = OzHttpUtility.UrlEncode(prefix);
                href = "/" + prefix + href;
            }

            return href;
        }

        public void AddSeparator()
        {
            Model.AddItem(new OzGPC_MenuSeparatorItem());
        }

        /// <summary>
        /// Returns whether a divider was placed or was already there. A single segment means this
        /// level, where a divider that is already last is not doubled. Otherwise each branch whose
        /// name equals any path segment gets the path minus its first segment, and the first
        /// success ends the search; false means no branch took it.
        /// </summary>
        public bool AddSeparator(string menuItem)
        {
            string[] menutree = OzGSN.SplitPathToTreeNodes(menuItem);
            if (menutree.Length == 1)//Leaf
            {
                List<OzGPC> items = Model.ItemsCopy;
                int count = items.Count;
                if (count > 0 && items[count - 1] is OzGPC_MenuSeparatorItem)
                {
                    return true;
                }
                AddSeparator();
                return true;
            }

            foreach (OzGPC currentItem in Model.ItemsCopy)
            {
                if (currentItem is OzGPC_SubMenuItem && 
                    menutree.Any(treeItem => treeItem.Equals((currentItem as IOzMenuItem).MenuName)) &&
                    (currentItem as OzGPC_SubMenuItem).AddSeparator(menuItem.Replace(menutree[0] + "/", string.Empty)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// When called from OzGPC_MenuResponsive.Add, the sender is the separator node's parent,
        /// whose string form becomes the path; a sender that is not an OzGSN adds nothing.
        /// </summary>
        private void addSeparatorItem(object sender)
        {
            string menuItemPath = string.Empty;
            OzGSN leaf = sender as OzGSN;
            if (leaf != null)
            {
                menuItemPath = leaf.ToString();
                AddSeparator(menuItemPath);
            }
        }

        /// <summary>
        /// Adds the single remaining segment at this level, or returns the entry that already holds
        /// the same URL; an empty path returns null. Items become link leaves and submenus become
        /// nested branches.
        /// </summary>
        private OzGPC AddMenu(string menuItem, string[] menutree, string url = "", string icon = "", MenuItemType type = MenuItemType.Item, bool issub = true, string label = null, OzTargetPage target = OzTargetPage._self, string onclickjs = null)
        {
            if (menutree.Length == 0)
            {
                return null;
            }
            OzGPC item = itemExistsWithURL(url);
            if (item != null)
            {
                return item;
            }

            string leaf = null;
            // A given label overrides the path segment as the display name of the leaf. A segment
            // above the leaf keeps its name, which the walk down the path looks for next.
            if (string.IsNullOrEmpty(label) || menutree.Length > 1)
            {
                leaf = menutree[0];
            }
            else
            {
                leaf = label;
            }

            if (type == MenuItemType.Item)
            {
                return addLeaf(leaf, url, target, onclickjs, icon);
            }
            else
            {
                return addSubmenu(leaf, issub, onclickjs, icon);
            }
        }

        /// <summary>
        /// Matches the exact href; branches and separators built here have a null href.
        /// </summary>
        private OzGPC itemExistsWithURL(string url)
        {
            foreach (OzGPC currentItem in Model.ItemsCopy)
            {
                if ((currentItem as IOzMenuItem).Href == url)
                {
                    return currentItem;
                }
            }
            return null;
        }

        /// <summary>
        /// The name is set before SetIcon runs, since SetIcon builds the label from MenuName.
        /// </summary>
        private OzGPC_MenuItemResponsive addLeaf(string leaf, string url, OzTargetPage target, string onclickjs, string icon)
        {
            OzGPC_MenuItemResponsive menuItem = new OzGPC_MenuItemResponsive(url, leaf);
            menuItem.Target = target;
            menuItem.OnClickJS = onclickjs;
            if (!string.IsNullOrEmpty(icon))
            {
                menuItem.SetIcon(icon);
            }
            Model.AddItem(menuItem);
            return menuItem;
        }

        /// <summary>
        /// The branch inherits this menu's position, so an upward menu opens upward at every depth.
        /// </summary>
        private OzGPC_SubMenuItem addSubmenu(string leaf, bool issub, string onclickjs, string icon)
        {
            OzGPC_SubMenuItem menuItem = new OzGPC_SubMenuItem(this.Position, leaf, issub);
            menuItem.OnClickJS = onclickjs;
            if (!string.IsNullOrEmpty(icon))
            {
                menuItem.SetIcon(icon);
            }
            Model.AddItem(menuItem);
            return menuItem;
        }

        /// <summary>
        /// Example: path File/Open as an Item with no File entry yet. A File leaf is added carrying
        /// the Open URL, and the call repeats. Now the File leaf matches and is rebuilt as a File
        /// branch, Open is added inside it as a leaf, and the branch takes the leaf's place.
        /// </summary>
        public void ModifyMenuItem(string menuItem, string url = "", bool isSub = true, string icon = "", MenuItemType type = MenuItemType.Item, string label = null, OzTargetPage target = OzTargetPage._self, string onclickjs = null)
        {
            string[] menutree = OzGSN.SplitPathToTreeNodes(menuItem);

            if (menuItem == "*")
            {
                AddSeparator();
                return;
            }

            if (menutree.Length == 1)
            {
                AddMenu(menuItem, menutree, url, icon, type, isSub, label, target, onclickjs);
                return;
            }

            // The loop runs over a snapshot, so replacing a leaf with a branch during the walk
            // leaves the loop intact.
            List<OzGPC> items = Model.ItemsCopy;
            for (int i = 0; i < items.Count; i++)
            {
                OzGPC currentItem = items[i];
                if (modifySelectedMenuItem(currentItem, menutree, menuItem, url, isSub, icon, type, label, target, onclickjs))
                {                    
                    return;
                }
            }
            if (menutree.Length > 1)
            {
                if (type == MenuItemType.Item)
                {
                    addLeaf(menutree[0], url, target, onclickjs, icon);
                }
                else
                {
                    addSubmenu(menutree[0], isSub, onclickjs, icon);
                }
                ModifyMenuItem(menuItem, url, isSub, icon, type, label, target, onclickjs);
            }
        }

        /// <summary>
        /// Returns false unless the entry's name equals the first segment. A matching branch takes
        /// the rest of the path. A matching leaf becomes a branch with its name and its icon (or
        /// the provider's icon, if the provider names one), and that branch takes the rest. Any
        /// other kind, such as a separator, returns false.
        /// </summary>
        private bool modifySelectedMenuItem(OzGPC currentItem, string[] menutree, string menuItem, string url = "", bool isSub = true, string icon = "", MenuItemType type = MenuItemType.Item, string label = null, OzTargetPage target = OzTargetPage._self, string onclickjs = null)
        {
            if (!(currentItem as IOzMenuItem).MenuName.Equals(menutree[0]))
            {
                return false;
            }

            // Example: Tools/Backup/Run with first segment Tools leaves Backup/Run.
            string itemName = menuItem.Replace(menutree[0] + "/", string.Empty);
            OzGPC_SubMenuItem existedItem = null;
            if (currentItem is OzGPC_SubMenuItem)
            {
                existedItem = currentItem as OzGPC_SubMenuItem;
                existedItem.ModifyMenuItem(
                    itemName, 
                    url, 
                    isSub, 
                    icon, type, 
                    label, 
                    target, 
                    onclickjs);
                return true;
            }
            else if (currentItem is OzGPC_MenuItemResponsive)
            {
                existedItem = new OzGPC_SubMenuItem(Position, (currentItem as IOzMenuItem).MenuName, isSub);
                existedItem.SubMenuIconProvider = SubMenuIconProvider;

                string subMenuIcon = (currentItem as OzGPC_MenuItemResponsive).MenuIcon;
                if (SubMenuIconProvider != null)
                {
                    string overridedIcon = SubMenuIconProvider.GetIconForSubMenu(existedItem.MenuName);
                    if (!string.IsNullOrEmpty(overridedIcon))
                    {
                        subMenuIcon = overridedIcon;
                    }
                }

                if (!string.IsNullOrEmpty(subMenuIcon))
                {
                    existedItem.SetIcon(subMenuIcon);
                }
                existedItem.ModifyMenuItem(
                    itemName,
                    url,
                    isSub,
                    icon, type,
                    label,
                    target, 
                    onclickjs);

                Model.ReplaceItem(currentItem, existedItem);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Turns a site-map node into a path call: the breadcrumb without the root prefix is the
        /// path, so Home/Tools/Backup gives Tools/Backup. The href comes from createHref, a node
        /// with children becomes a submenu, and the sub flag is always false here.
        /// </summary>
        public void AddChild(object sender, OzGSN child, string itemHref, string icon, string label = null, string onclickjs = null, string rootPrefix = "Home/")
        {
            // A name starting with - is a separator, placed at the level given by the sender.
            if (child.Name.StartsWith("-"))
            {
                addSeparatorItem(sender);
                return;
            }
            // A node without a name only makes its parent a submenu, which the application fills
            // (Notepad's File and Format); it is no entry of its own.
            if (child.Name.Length == 0)
            {
                return;
            }

            string menuItemPath = child.GetBreadCrumb().Replace(rootPrefix, string.Empty);

            string href = createHref(child, itemHref);

            // A node with children becomes a branch at once, so its children nest under it when
            // they are added.
            OzGPC_SubMenuItem.MenuItemType itemType = child.Children.Count > 0 ?
                OzGPC_SubMenuItem.MenuItemType.SubMenu : 
                OzGPC_SubMenuItem.MenuItemType.Item;

            ModifyMenuItem(menuItemPath, href, false, icon, itemType, label, child.Target, onclickjs);
        }

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                // The repeated check under the lock keeps a concurrent second call from disposing
                // the label, the label row and every entry again.
                if (MenuNameLabel != null)
                {
                    MenuNameLabel.Dispose();
                    MenuNameLabel = null;
                }

                if (MenuNameList != null)
                {
                    MenuNameList.Dispose();
                    MenuNameList = null;
                }
                Model.DisposeItems();
                base.Dispose();
            }
        }

        /// <summary>
        /// Removes the previous image from the label row and inserts the new one at the front with
        /// auto sizes; an empty icon changes nothing.
        /// </summary>
        public virtual void SetIcon(string icon)
        {
            if (string.IsNullOrEmpty(icon))
            {
                return;
            }

            Model.Label.Remove(_icon, true);
            _icon = new OzGPC_Image(icon);

            _icon.Class = "MenuIcon";

            Model.Label.Insert(0, _icon, "auto","auto");
        }

        /// <summary>
        /// The label constructor runs first. Up prefixes dropup, sets CustomStyle to OpenUpStyle
        /// and appends an arrow; Down prefixes dropdown and clears CustomStyle. When isSubClass is
        /// false the class was null, so it becomes just dropup or dropdown plus a trailing space.
        /// </summary>
        public OzGPC_SubMenuItem(OzMenuPosition position, string label, bool isSubClass = false) : this(label, isSubClass)
        {
            Position = position;
            switch (Position)
            {
                case OzMenuPosition.Up:
                    base.Class = "dropup " + base.Class;
                    CustomStyle = "OpenUpStyle";
                    AddArrow();
                    break;
                case OzMenuPosition.Down:
                    base.Class = "dropdown " + base.Class;
                    CustomStyle = string.Empty;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds the label row, a horizontal list without spacing whose name label is in HTML
        /// mode, so markup in the name is kept. isSubClass gives nested branches the submenu
        /// classes; otherwise the class is null.
        /// </summary>
        public OzGPC_SubMenuItem(string label, bool isSubClass = false)
        {
            Position = OzMenuPosition.Down;
            MenuNameLabel = new OzGPC_Label(label, OzGPC_Label.ContentMode.HTML);

            MenuNameList = new OzGPC_List();
            MenuNameList.Orientation = OzListItemType.Horizontal;
            MenuNameList.ItemDistance = "0";
            MenuNameList.Class = "ListItem";

            MenuNameList.CSS.Box.Height = "100%";
            MenuNameList.CSS.Box.Display = BoxDisplay.Block;
            MenuNameList.CSSUpdate();

            MenuNameList.Add(MenuNameLabel);

            if (isSubClass == false)
            {
                base.Class = null;
                return;
            }
            base.Class = "dropdown-submenu dropdown-submenu-custom";
        }

        /// <summary>
        /// Appends an empty MenuArrow container after the name in the label row.
        /// </summary>
        protected virtual void AddArrow()
        {
            OzGPC_Container arrow = new OzGPC_Container();
            arrow.Class = "MenuArrow";
            MenuNameList.Add(arrow);
        }
    }
}
