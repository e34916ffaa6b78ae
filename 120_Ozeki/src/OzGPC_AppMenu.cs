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
            _root = root;
            AddClass("bluemainmenu");
            Model.ClearItems();
            CreateMenu();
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
        /// The base constructor calls this before the root is known; it adds nothing then. The
        /// items are placed by their path below the root (an application's own sitemap node as
        /// root gives "File/Home", not "Scheduler/File/Home").
        /// </summary>
        protected override void CreateMenu(OzHttpRequestParams requestParams = null)
        {
            if (_root == null)
                return;
            string rootPrefix = _root.GetBreadCrumb() + "/";
            foreach (OzGSN item in _root.Children.ToArray())
                Add(item, requestParams, rootPrefix);
        }
    }
}
