namespace Ozeki
{
    /// <summary>
    /// The toolbar of an application page: the application image, the icon links and, on the
    /// right, a component of the page's choice.
    /// </summary>
    public class OzGPC_Toolbar : OzGPC_BlueToolbar
    {
        private readonly OzGPC_Container _right = new OzGPC_Container();

        public OzGPC_Toolbar() : this(null, null)
        {
        }

        public OzGPC_Toolbar(OzGPC rightContent) : this(rightContent, null)
        {
        }

        /// <summary>
        /// image is the application image shown first; with isAppImage it gets the app image
        /// class.
        /// </summary>
        public OzGPC_Toolbar(OzGPC rightContent, string image, bool isAppImage = false)
        {
            if (!string.IsNullOrEmpty(image))
            {
                var img = new OzGPC_Image(image);
                img.AddClass(isAppImage ? "ToolbarAppImage" : "ToolbarImage");
                Add(img);
            }
            _right.AddClass("ToolbarRight");
            _right.Content = rightContent;
        }

        public void SetRightContent(OzGPC content)
        {
            _right.Content = content;
            _right.Refresh();
        }

        /// <summary>
        /// Adds an icon linking to a page: a link starting with "/" or a scheme is used as it is,
        /// one starting with "?" is added to targetPage, any other is the page name ("?a=").
        /// </summary>
        /// <summary>
        /// As above, with followURL as the path the link is added to (e.g. the app's "/Gateway").
        /// </summary>
        public OzGPC AddIcon(string link, OzGPC icon, string followURL, OzTargetPage target, bool enableWhenSelected = false, bool isToggle = false)
        {
            return AddIcon(link, icon, enableWhenSelected, isToggle, followURL, target);
        }

        public OzGPC AddIcon(string link, OzGPC icon, bool enableWhenSelected = false, bool isToggle = false, string targetPage = "", OzTargetPage clickAction = OzTargetPage._self)
        {
            string href;
            if (string.IsNullOrEmpty(link) || link.StartsWith("/") || link.Contains("://"))
                href = link;
            else if (link.StartsWith("?"))
                href = (targetPage ?? "") + link;
            else
                href = (targetPage ?? "") + "/?a=" + link;

            var hyperlink = new OzGPC_Hyperlink(href, icon, clickAction);
            hyperlink.AddClass("ToolbarLink");
            if (isToggle)
                hyperlink.AddClass("ToolbarToggle");
            if (enableWhenSelected)
                hyperlink.AddClass("ToolbarEnableWhenSelected");
            insertBeforeRight(hyperlink);
            return hyperlink;
        }

        /// <summary>
        /// Adds an icon that is no link, e.g. a button that handles its own click. The web GUI
        /// draws no loading state, so useLoading and loadingClone (false at every caller) change
        /// nothing.
        /// </summary>
        public OzGPC AddIcon(OzGPC icon, bool useLoading = false, bool loadingClone = false)
        {
            icon.AddClass("ToolbarLink");
            insertBeforeRight(icon);
            return icon;
        }

        /// <summary>
        /// Adds a vertical line between icons; hideIfScreenSmall leaves it out on small screens.
        /// </summary>
        public void AddSeparator(bool hideIfScreenSmall = true)
        {
            var separator = new OzGPC_Label("");
            separator.AddClass("ToolbarSeparator");
            separator.HideIfScreenSmall = hideIfScreenSmall;
            insertBeforeRight(separator);
        }

        /// <summary>
        /// Adds the logout icon (page "exit").
        /// </summary>
        public void AddExitButton(bool enableWhenSelected = false, bool isToggle = false)
        {
            AddIcon("/?a=exit", new OzGPC_ToolbarButton("Exit.svg", "Exit"), enableWhenSelected, isToggle, "", OzTargetPage._self);
        }

        private void insertBeforeRight(OzGPC item)
        {
            Remove(_right, false);
            Add(item);
            Add(_right);
        }
    }
}
