using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// The menu of an application: the pages under the application's sitemap node, those the
    /// user may view.
    /// </summary>
    public class OzGPC_AppMenu : OzGPC_MenuResponsive
    {
        private readonly OzGSN _root;

        public OzGPC_AppMenu(OzGSN root)
        {
            // The items are built at each render (IndexB), when a subclass is fully constructed.
            _root = root;
            AddClass("bluemainmenu");
        }

        /// <summary>
        /// The sitemap node whose children the menu shows.
        /// </summary>
        protected OzGSN AppMenu => _root;

        /// <summary>
        /// Adds "Exit" to the File submenu: it closes the application and goes back to the
        /// desktop, as the title bar's X does.
        /// </summary>
        protected void AppendExitButtonToFileMenu()
        {
            var filemenu = Model.ItemsCopy.OfType<OzGPC_SubMenuItem>().FirstOrDefault(x => x.MenuName == "File");
            if (filemenu == null)
                return;
            filemenu.Model.AddItem(new OzGPC_MenuItemResponsive("/?a=Desktop", "Exit", "OzTaskButtonClose.svg"));
        }

        /// <summary>
        /// Builds the items again from the sitemap, e.g. after the application added pages.
        /// </summary>
        public void RegenerateMenu(OzHttpRequestParams requestParams)
        {
            Model.ClearItems();
            CreateMenu(requestParams);
        }

        /// <summary>
        /// The base constructor calls this before the root is known; it adds nothing then.
        /// </summary>
        protected override void CreateMenu(OzHttpRequestParams requestParams = null)
        {
            if (_root == null)
                return;
            // Paths are taken below the root, which may be an application's node in the site map.
            foreach (OzGSN item in _root.Children.ToArray())
                Add(item, requestParams, _root.GetBreadCrumb() + "/");
        }
    }
}
