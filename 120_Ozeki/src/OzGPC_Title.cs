#nullable disable

namespace Ozeki
{
    /// <summary>
    /// Creates the header of the title
    /// </summary>
    public class OzGPC_Title : OzGPC_Nav
    {
        /// <summary>
        /// Kept in a field so IndexB can attach the collapse target to it once the page's menu is
        /// known.
        /// </summary>
        OzGPC_Button _menuShowHideButton;
        protected const string containerfluid = "container-fluid";

        #region --PROPERTIES--

        /// <summary>
        /// Gets the header and title bar list
        /// </summary>
        public OzGPC_List Header { get; protected set; }

        /// <summary>
        /// Gets the container of the whole list
        /// </summary>
        public OzGPC_List Container { get; protected set; }

        /// <summary>
        /// Gets the login header
        /// </summary>
        public OzGPC_AppLoginHeader LoginHeader { get; protected set; }

        #endregion


        /// <summary>
        /// Constructor of a new instance of the <see cref="OzGPC_Title" /> class
        /// </summary>
        public OzGPC_Title()
            : base()
        {
            // Bootstrap navbar classes; the toggle button and collapsed menu rely on this markup.
            Class = "navbar navbar-default";
            Container = new OzGPC_List
            {
                ItemDistance = "0",
                Class = containerfluid                
            };
            // The header and login header are built through virtual factories, so a subclass
            // override runs before its own constructor body has run.
            Header = CreateHeader();
            LoginHeader = CreateLoginHeader();
            // Order gives the rendering order: brand and menu button first, then the login area.
            Container.AddItems(Header, LoginHeader);
            Content = Container;
        }

        protected virtual OzGPC_List CreateHeader()
        {
            OzGPC_List list = new OzGPC_List
            {
                ItemDistance = "0",
                Class = "navbar-header"
            };
            // Inline, auto width and no wrapping keep logo and title on one line beside the toggle
            // button.
            list.CSS.Box.Width = "auto";
            list.CSS.Box.Display = BoxDisplay.Inline;
            list.CSS.Text.WhiteSpace = TextWhiteSpace.Nowrap;
            // CSS changes are applied only after CSSUpdate, so set every property before calling
            // it.
            list.CSSUpdate();

            // Create logo
            OzGPC_Image logoImage = createLogoImage();

            // Create title
            OzGPC_AppTitle title = new OzGPC_AppTitle();

            // Have the logo and title as inlines
            OzGPC_List logoAndTitle = addLogoAndTitleToHorizontalList(logoImage, title);

            //Whole header should be a link to home page
            OzGPC_Hyperlink hyperlink = createHomeLink(logoAndTitle);

            //Create the menu show/hide button for the responsive toolbar
            OzGPC_Container collapsedMenu = createMenuShowHideDiv();

            //Add home link and menu button to header
            list.AddItems(hyperlink, collapsedMenu);

            return list;
        }

        /// <summary>
        /// Creates a bar where logo and title fit side by side
        /// </summary>
        /// <param name="logoimage">Logo image</param>
        /// <param name="title">Title</param>
        /// <returns>A list with logo and title inline</returns>
        private OzGPC_List addLogoAndTitleToHorizontalList(OzGPC_Image logoimage, OzGPC title)
        {
            // Empty class so no Bootstrap styling affects the logo and title row.
            OzGPC_List list = new OzGPC_List {
                ItemDistance = "0",
                Class = ""
            };
            list.CSS.Box.Display = BoxDisplay.Inline;
            list.CSSUpdate();

            list.AddItems(logoimage, title);

            return list;
        }
        /// <summary>
        /// Creates the CubeLogo image inline
        /// </summary>
        /// <returns>CubeLogo image</returns>
        private OzGPC_Image createLogoImage()
        {
            // A fixed 40px square floated left keeps the title text next to the logo at any title
            // length.
            OzGPC_Image image = new OzGPC_Image(Labeling.CubeLogo, "logo")
            {
                CSS =
                { 
                    Box =
                    { 
                        Float = BoxFloat.Left,
                        Width = "40px", 
                        Height = "40px" 
                    }
                }
            };
            image.CSSUpdate();
            return image;
        }
        /// <summary>
        /// Creates the home link
        /// </summary>
        /// <param name="content">Hold <see cref="OzGPC_List"/> containing <see cref="OzGPC_Image"/> logo and <see cref="OzGPC_AppTitle"/> Title</param>
        /// <returns></returns>
        private OzGPC_Hyperlink createHomeLink(OzGPC content)
        {
            // The whole brand area links to the Home action; zero vertical padding keeps the
            // navbar height set by the 40px logo.
            OzGPC_Hyperlink hyperlink = new OzGPC_Hyperlink("/?a=Home")
            {
                Class = "navbar-brand",
                CSS =
                {
                    Box =
                    {
                        Width = "100%",
                        Display = BoxDisplay.Inline,
                        FlexDirection = BoxFlexDirection.Row,
                        Height = "auto",
                        PaddingBottom = "0",
                        PaddingTop = "0"
                    }
                }
            };
            hyperlink.CSSUpdate();

            return hyperlink;
        }
        /// <summary>
        /// Creates the menu show/hide button
        /// </summary>
        /// <returns></returns>
        protected OzGPC_Container createMenuShowHideDiv(string iconBar = "icon-bar")
        {
            OzGPC_Container container = new OzGPC_Container();
            container.Class = "toogle-button";
            _menuShowHideButton = new OzGPC_Button();
            // The default click script is removed so that only the Bootstrap collapse attributes
            // react to clicks.
            _menuShowHideButton.JS.Script.RemoveScript(OzScriptType.OnClick);
            _menuShowHideButton.Class = "navbar-toggle collapsed";


            _menuShowHideButton.Label = "<span class='sr-only'>Toggle navigation</span>" +
                         "<span class='" + iconBar + "'></span>" +
                         "<span class='" + iconBar + "'></span>" +
                         "<span class='" + iconBar + "'></span>";
            container.Content = _menuShowHideButton;
            return container;
        }
        
        /// <summary>
        /// Create the login header
        /// </summary>
        /// <returns></returns>
        protected virtual OzGPC_AppLoginHeader CreateLoginHeader()
        {
            // Override to supply a different login area.
            return new OzGPC_AppLoginHeader();
        }

        /// <summary>
        /// Wires the menu button to the page's menu on the first render that finds one. A non-empty
        /// CustomData marks it as done, so later renders skip the site map lookup. When no page or
        /// menu is found, it renders without collapse attributes and tries again on the next
        /// request.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            if (_menuShowHideButton == null || !string.IsNullOrEmpty(_menuShowHideButton.CustomData))
            {
                base.IndexB(r);
                return;
            }
            OzGSN gsn = findGSN(r);
            if (gsn == null)
            {
                base.IndexB(r);
                return;
            }

            OzGPC menu = gsn.GetMenu();
            if (menu == null)
            {
                base.IndexB(r);
                return;
            }

            // data-target must match the menu's rendered ID, for example "#Menu12" for ID
            // "Menu12", or the button toggles nothing.
            _menuShowHideButton.CustomData = "data-toggle='collapse' data-target='#" + menu.ID + "' aria-expanded='false'";
            base.IndexB(r);
        }

        /// <summary>
        /// Returns null when the request has no PageName parameter or the site map has no matching
        /// page.
        /// </summary>
        private OzGSN findGSN(OzHttpRequestParams req)
        {
            if (!req.RequestParamList.ContainsKey("PageName"))
            {
                return null;
            }
            string pageName = req.RequestParamList["PageName"];
            OzGSNRequest ozGSNRequest = new OzGSNRequest(req, pageName);
            // FindPage takes the request by ref.
            return OzSiteMap.Instance.FindPage(ref ozGSNRequest);
        }

        #region --DISPOSAL--
        /// <summary>
        /// Disposes the object
        /// </summary>
        public override void Dispose()
        {
            // Checked twice, outside and inside the lock, so concurrent Dispose calls release the
            // children only once.
            if (IsDisposed) { return; }
            lock (SYNC)
            {
                if (IsDisposed) { return; }

                if (Header != null)
                {
                    Header.Dispose();
                    Header = null;
                }

                if (_menuShowHideButton != null)
                {
                    _menuShowHideButton.Dispose();
                    _menuShowHideButton = null;
                }

                if (LoginHeader != null)
                {
                    LoginHeader.Dispose();
                    LoginHeader = null;
                }

                if (Container != null)
                {
                    Container.Dispose();
                    Container = null;
                }

                // Base disposal runs last, after the children built here have been released.
                base.Dispose();
            }
        }
        #endregion
    }
}
