using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// A node of the site map of the web GUI: a page or a folder of pages. A page has a "Main"
    /// component; "Title", "Menu", "Toolbar" and "Statusbar" are taken from the nearest node up
    /// the tree that has them, so an application sets them once on its root node. The node's name
    /// is its address ("a" parameter); a name such as "Help&amp;topic=X" carries parameters after
    /// the page name. Only users in AllowedUserGroups (or, when that is empty, in those of the
    /// nearest node above that has any) may view it.
    /// </summary>
    public class OzGSN : IDisposable
    {
        public const string Component_Main = "Main";
        public const string Component_Title = "Title";
        public const string Component_Menu = "Menu";
        public const string Component_Toolbar = "Toolbar";
        public const string Component_Statusbar = "Statusbar";

        private readonly Dictionary<string, OzGPC> _components = new Dictionary<string, OzGPC>();
        private OzItemManager<OzUserGroup> _allowedUserGroups;
        private string _label;

        public OzGSN()
            : this(string.Empty)
        {
        }

        public OzGSN(string name)
        {
            Name = name ?? string.Empty;
            Children = new List<OzGSN>();
            Visibility = OzVisibility.Visible;
        }

        public OzGSN(string name, string url)
            : this(name)
        {
            Href = url;
        }

        public string Name { get; set; }

        /// <summary>
        /// The text shown in menus; the page name when none is set.
        /// </summary>
        public string Label
        {
            get { return string.IsNullOrEmpty(_label) ? PageNameOf(Name) : _label; }
            set { _label = value; }
        }

        /// <summary>
        /// Path segment of an application's pages, e.g. "ControlPanel" gives "/ControlPanel/?a=Home".
        /// </summary>
        public string Prefix { get; set; }

        public string Icon { get; set; }

        public string OnClickJS { get; set; }

        public OzVisibility Visibility { get; set; }

        /// <summary>
        /// Where a link opens (for nodes added with AddLink).
        /// </summary>
        public OzTargetPage Target { get; set; }

        public OzGSN Parent { get; private set; }

        public List<OzGSN> Children { get; private set; }

        /// <summary>
        /// The layout the page is shown with; null means the web server's default layout.
        /// </summary>
        public OzGPLBase PageLayout { get; set; }

        public OzItemManager<OzUserGroup> AllowedUserGroups
        {
            get { return _allowedUserGroups ??= new OzItemManager<OzUserGroup>(); }
        }

        private string _href;

        /// <summary>
        /// The link of the page: the prefixes of the nodes above, then "?a=" and the name.
        /// </summary>
        public string Href
        {
            get
            {
                if (_href != null) return _href;
                if (!_components.ContainsKey(Component_Main)) return null;
                string prefix = RecursivePrefixBuild();
                return (string.IsNullOrEmpty(prefix) ? "/" : "/" + Uri.EscapeDataString(prefix) + "/") + "?a=" + Name;
            }
            set { _href = value; }
        }

        /// <summary>
        /// The page name part of an address: "Help&amp;topic=X" gives "Help".
        /// </summary>
        public static string PageNameOf(string name)
        {
            if (string.IsNullOrEmpty(name)) return string.Empty;
            int amp = name.IndexOf('&');
            return amp < 0 ? name : name.Substring(0, amp);
        }

        #region Tree

        public OzGSN AddChild(OzGSN child, OzVisibility visibility)
        {
            child.Parent?.detach(child);
            child.Parent = this;
            child.Visibility = visibility;
            lock (Children)
            {
                Children.Add(child);
            }
            return child;
        }

        /// <summary>
        /// A folder: a node without a page of its own.
        /// </summary>
        public OzGSN AddChild(string name, OzVisibility visibility = OzVisibility.Visible, string icon = "")
        {
            return AddChild(new OzGSN(name) { Icon = icon }, visibility);
        }

        /// <summary>
        /// A menu entry that leads to a fixed address instead of a page of its own.
        /// </summary>
        public OzGSN AddLink(string label, string href, string icon, OzTargetPage target = OzTargetPage._self)
        {
            return AddChild(new OzGSN(label, href) { Icon = icon, Target = target }, OzVisibility.Visible);
        }

        /// <summary>
        /// A page with the given component, e.g. a session container the application built itself.
        /// </summary>
        public OzGSN AddChild(string name, OzGPC page, OzVisibility visibility = OzVisibility.Visible, string icon = "")
        {
            var child = new OzGSN(name) { Icon = icon };
            child.SetComponent(Component_Main, page);
            return AddChild(child, visibility);
        }

        public OzGSN AddChild(string name, string label, OzGPC page, OzVisibility visibility)
        {
            var child = new OzGSN(name) { Label = label };
            child.SetComponent(Component_Main, page);
            return AddChild(child, visibility);
        }

        /// <summary>
        /// A page whose component of the given type is built for each session (or as the session
        /// type says).
        /// </summary>
        public OzGSN AddChildType(string name, Type pageType, OzVisibility visibility = OzVisibility.Visible, string icon = "", OzSessionType sessionType = OzSessionType.SessionBased)
        {
            return AddChildType(name, null, pageType, visibility, icon, sessionType);
        }

        public OzGSN AddChildType(string name, string label, Type pageType, OzVisibility visibility, string icon, OzSessionType sessionType = OzSessionType.SessionBased)
        {
            var child = new OzGSN(name) { Label = label, Icon = icon };
            child.SetComponent(Component_Main, CreateContainer(pageType, sessionType));
            return AddChild(child, visibility);
        }

        /// <summary>
        /// A page whose component of the given type is built with initParam as its constructor
        /// arguments, e.g. an About page given the application it tells of.
        /// </summary>
        public OzGSN AddChildTypeWithInitParam(string name, Type pageType, object[] initParam, OzVisibility visibility = OzVisibility.Visible, string icon = "", OzSessionType sessionType = OzSessionType.SessionBased)
        {
            return AddChildTypeWithInitParam(name, null, pageType, initParam, visibility, icon, sessionType);
        }

        /// <summary>
        /// The component is built with the given arguments, e.g. the application itself.
        /// </summary>
        public OzGSN AddChildTypeWithInitParam(string name, Type pageType, params object[] initParam)
        {
            return AddChildTypeWithInitParam(name, null, pageType, initParam, OzVisibility.Visible, "", OzSessionType.SessionBased);
        }

        public OzGSN AddChildTypeWithInitParam(string name, string label, Type pageType, object[] initParam, OzVisibility visibility, string icon, OzSessionType sessionType = OzSessionType.SessionBased)
        {
            var child = new OzGSN(name) { Label = label, Icon = icon };
            child.SetComponent(Component_Main, CreateContainer(pageType, sessionType, initParam));
            return AddChild(child, visibility);
        }

        /// <summary>
        /// A page shown alone, without the title, menu, toolbar and status bar around it (e.g. the
        /// login page).
        /// </summary>
        public OzGSN AddChildLayoutType(string name, Type pageType, OzSessionType sessionType = OzSessionType.SessionBased)
        {
            OzGSN child = AddChildType(name, pageType, OzVisibility.Hidden, "", sessionType);
            child.PageLayout = new OzGPL_Main();
            return child;
        }

        /// <summary>
        /// Adds the details page of the items of type T under the "Details" folder, named by the
        /// type's DetailsPageName. With deletePage an existing page of that name is replaced.
        /// </summary>
        public OzGSN AddDetailsPage<T>(bool addToNavigation = false, bool deletePage = false) where T : OzManagedItem
        {
            return AddDetailsPage<T>(null, addToNavigation, deletePage);
        }

        /// <summary>
        /// AddDetailsPage&lt;T&gt; for an item type known only at run time (found by name).
        /// </summary>
        public OzGSN AddDetailsPage(Type itemType, bool addToNavigation = false, bool deletePage = false)
        {
            var m = GetType().GetMethods().First(x => x.Name == nameof(AddDetailsPage) && x.IsGenericMethod && x.GetParameters().Length == 3);
            return (OzGSN)m.MakeGenericMethod(itemType).Invoke(this, new object[] { null, addToNavigation, deletePage });
        }

        public OzGSN AddDetailsPage<T>(Type pageType, bool addToNavigation = false, bool deletePage = false) where T : OzManagedItem
        {
            string pageName = OzEntityDescription<T>.Get.DetailsPageName;
            OzGSN details = FindChild(OzSiteMap.PageName_Details) ?? AddChild(OzSiteMap.PageName_Details, OzVisibility.Hidden, "");

            OzGSN existing = details.FindChild(pageName);
            if (existing != null)
            {
                if (!deletePage) return existing;
                details.RemoveChild(existing);
            }

            pageType ??= typeof(Page_Details<>).MakeGenericType(typeof(T));
            return details.AddChildType(pageName, pageType, addToNavigation ? OzVisibility.Visible : OzVisibility.Hidden, "", OzSessionType.URLBased);
        }

        public OzGSN FindChild(string name)
        {
            lock (Children)
            {
                return Children.FirstOrDefault(c => c.Name == name) ?? Children.FirstOrDefault(c => PageNameOf(c.Name) == name);
            }
        }

        public bool RemoveChild(OzGSN child)
        {
            if (child == null) return false;
            bool removed = detach(child);
            if (removed) child.Parent = null;
            return removed;
        }

        public bool RemoveChild(string name)
        {
            return RemoveChild(FindChild(name));
        }

        private bool detach(OzGSN child)
        {
            lock (Children)
            {
                return Children.Remove(child);
            }
        }

        /// <summary>
        /// The page asked for. Within the application whose prefix starts the request path first,
        /// then anywhere in the tree (nearest first). A folder found by its name stands for its
        /// first page, e.g. an application's root for its home page.
        /// </summary>
        public OzGSN FindPage(ref OzGSNRequest request)
        {
            string name = string.IsNullOrEmpty(request.PageName) ? OzSiteMap.PageName_Home : request.PageName;
            string prefix = request.Prefix;

            if (!string.IsNullOrEmpty(prefix))
            {
                OzGSN app = findNode(n => n.Prefix == prefix);
                if (app != null)
                {
                    OzGSN inApp = app.findNode(n => n != app && PageNameOf(n.Name) == name);
                    if (inApp != null) return pageOf(inApp);
                }
            }

            OzGSN found = findNode(n => PageNameOf(n.Name) == name);
            return found == null ? null : pageOf(found);
        }

        private static OzGSN pageOf(OzGSN node)
        {
            if (node._components.ContainsKey(Component_Main)) return node;
            return node.findNode(n => n._components.ContainsKey(Component_Main));
        }

        /// <summary>
        /// Breadth first, this node included.
        /// </summary>
        private OzGSN findNode(Func<OzGSN, bool> match)
        {
            var queue = new Queue<OzGSN>();
            queue.Enqueue(this);
            while (queue.Count > 0)
            {
                OzGSN node = queue.Dequeue();
                if (match(node)) return node;
                OzGSN[] children;
                lock (node.Children)
                {
                    children = node.Children.ToArray();
                }
                foreach (OzGSN child in children) queue.Enqueue(child);
            }
            return null;
        }

        /// <summary>
        /// Puts a separator after this entry in its menu: a sibling node named "-".
        /// </summary>
        public OzGSN AddSeparator()
        {
            OzGSN menu = Parent ?? this;
            return menu.AddChild(new OzGSN("-"), OzVisibility.Visible);
        }

        /// <summary>
        /// The names from the root down to this node, e.g. "Home/Help/About".
        /// </summary>
        public string GetBreadCrumb()
        {
            var parts = new List<string>();
            for (OzGSN n = this; n != null; n = n.Parent) parts.Insert(0, n.Name);
            return string.Join("/", parts);
        }

        /// <summary>
        /// "Help/About" gives { "Help", "About" }.
        /// </summary>
        public static string[] SplitPathToTreeNodes(string path)
        {
            return (path ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// The prefixes from the root down to this node, joined with "/".
        /// </summary>
        public string RecursivePrefixBuild()
        {
            var parts = new List<string>();
            for (OzGSN n = this; n != null; n = n.Parent)
            {
                if (!string.IsNullOrEmpty(n.Prefix)) parts.Insert(0, n.Prefix);
            }
            return string.Join("/", parts);
        }

        #endregion

        #region Components

        public void SetComponent(string key, OzGPC component)
        {
            lock (_components)
            {
                if (component == null) _components.Remove(key);
                else _components[key] = component;
            }
        }

        /// <summary>
        /// The node's own component, or for all but "Main" the nearest one up the tree.
        /// </summary>
        public OzGPC GetComponent(string key)
        {
            lock (_components)
            {
                if (_components.TryGetValue(key, out OzGPC component)) return component;
            }
            if (key == Component_Main) return null;
            return Parent?.GetComponent(key);
        }

        public List<OzGPC> GetComponents()
        {
            lock (_components)
            {
                return _components.Values.ToList();
            }
        }

        public void SetTitle(OzGPC title) { SetComponent(Component_Title, title); }

        public void SetMenu(OzGPC menu) { SetComponent(Component_Menu, menu); }

        public void SetToolbar(OzGPC toolbar) { SetComponent(Component_Toolbar, toolbar); }

        public void SetStatusbar(OzGPC statusbar) { SetComponent(Component_Statusbar, statusbar); }

        public OzGPC GetMenu() { return GetComponent(Component_Menu); }

        /// <summary>
        /// The node's own page component, e.g. the session container of an application's home page.
        /// </summary>
        public OzGPC GetHome() { return GetComponent(Component_Main); }

        /// <summary>
        /// The component container of a page type: one generic session container per page type.
        /// With initParam each component is built with those constructor arguments.
        /// </summary>
        private static OzGPC CreateContainer(Type pageType, OzSessionType sessionType, object[] initParam = null)
        {
            Type containerType = typeof(OzGPC_SessionContainer<>).MakeGenericType(pageType);
            if (initParam == null)
                return (OzGPC)Activator.CreateInstance(containerType, sessionType);
            return (OzGPC)Activator.CreateInstance(containerType, sessionType, initParam);
        }

        #endregion

        #region Access

        /// <summary>
        /// A node whose visibility names its audience (guests, logged-in users, administrators,
        /// system users) is open to that audience alone. Otherwise guests' pages are open to all;
        /// administrators see everything; others need to be in one of the allowed groups of the
        /// nearest node that names any.
        /// </summary>
        public bool CanView(string userID)
        {
            if (Visibility.NamesAudience()) return Visibility.Admits(userID);
            for (OzGSN n = this; n != null; n = n.Parent)
            {
                if (n._allowedUserGroups == null || n._allowedUserGroups.Count == 0) continue;

                if (n._allowedUserGroups.ContainsKey(OzUserGroupManager.Instance.GroupGuests.ID)) return true;
                if (string.IsNullOrEmpty(userID)) return false;
                if (OzUserGroupManager.Instance.IsAdministrator(userID)) return true;
                return n._allowedUserGroups.Any(g => OzUserGroupManager.Instance.IsGroupMember(g.GroupName, userID));
            }
            return !string.IsNullOrEmpty(userID);
        }

        #endregion

        /// <summary>
        /// The path of names below the root, e.g. "File/Settings".
        /// </summary>
        public override string ToString()
        {
            var parts = new List<string>();
            for (OzGSN n = this; n != null && n.Parent != null; n = n.Parent)
            {
                parts.Insert(0, n.Name);
            }
            return parts.Count == 0 ? Name : string.Join("/", parts);
        }

        /// <summary>
        /// Takes the node out of the tree with its subtree.
        /// </summary>
        public void Dispose()
        {
            Parent?.RemoveChild(this);
            foreach (OzGSN child in Children.ToArray())
            {
                child.Dispose();
            }
        }
    }
}
