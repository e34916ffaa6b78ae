/*
 * Defines the Notepad application as a lazily created singleton that the platform can also load or
 * create itself; that object then replaces the singleton. It builds the app's menu tree and
 * sitemap: a session-scoped home page holding the editor, a title bar, and an app menu. The menu
 * receives the File/Home node so it can locate that home page. Application instances are
 * recognised by InstanceMatchPattern and named after their file in CreateApplicationInstance.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The Notepad app.
    /// </summary>
    [DataContract(Name = "OzAppNotepad", Namespace = "Ozeki")]
    public class OzAppNotepad : OzApp
    {
        #region Fields (4)

        private const string AppNameConst = "Notepad";
        private const string MenuName_Format = "Format";
        private const string Desktop_icon = "oz-app-notepad-desktop.svg";
        private static readonly object sync = new object(); // syncronize modification of the instance
        /// <summary>
        /// Set either by the first read of Instance or by PerformInitLoadedOrCreated2; the later
        /// assignment wins.
        /// </summary>
        private static OzAppNotepad _instance; // initialized only if it is loaded at least once (type loaded and 1 is created at least)

        #endregion Fields

        #region Properties (2)

        /// <summary>
        /// Gets the name of the application.
        /// </summary>
        public override string AppName
        {
            get
            {
                return AppNameConst;
            }
        }

        /// <summary>
        /// Gets the icon.
        /// </summary>
        public override string Icon
        {
            get
            {
                return Desktop_icon;
            }
        }

        #endregion Properties

        #region Methods (3)

        // Public Methods (1)

        /// <summary>
        /// The URL to instantiate
        /// </summary>
        public const string URL = "/Notepad/?a=Home&File={File}";

        /// <summary>
        /// If the application is opened for the first time after the starting of the ecosystem.
        /// </summary>
        protected override void FirstOpenAfterStart()
        {
            // If the file manager root already exists it is kept; otherwise it is created here
            // before Notepad is used.
            if (OzAppFileManager.Instance.FileManagerRoot != null)
            {
                return;
            }

            OzAppFileManager.Instance.InitFMRoot();
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static OzAppNotepad Instance
        {
            get
            {
                // Double-checked lock: the outer test skips locking once the instance exists, and
                // the inner test stops racing threads from constructing two.
                if (_instance == null)
                {
                    lock (sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzAppNotepad();
                        }
                    }
                }

                return _instance;
            }
        }

        #endregion Properties

        #region Constructors (1)

        private OzAppNotepad()
            : base()
        {
        }

        #endregion Methods

        #region Methods (6)

        // Protected Methods (2)

        /// <summary>
        /// Perform the init actions on loading or after creation of this instance of the application.
        /// </summary>
        /// <param name="createAction">The creation action.</param>
        protected sealed override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            // Whatever instance the platform loads or creates becomes the one Instance returns,
            // replacing any lazily built object.
            _instance = this;
        }

        // Public Methods (4)

        /// <summary>
        /// Application's menu
        /// </summary>
        /// <returns>The menu.</returns>
        public override OzGSN CreateMenu()
        {
            // File and Format each get one blank child. Their real entries are appended at render
            // time by OzGPC_AppMenuNotepad, which finds these submenus by MenuName. About is
            // hidden and gets OzAppLabeling_Notepad.Instance as its init parameter.
            OzGSN home = new OzGSN("Home");
            home.Prefix = AppName;
            home.AddChild("File", OzVisibility.Visible, "").AddChild(new OzGSN(), OzVisibility.Visible);
            home.AddChild(MenuName_Format, OzVisibility.Visible, "").AddChild(new OzGSN(), OzVisibility.Visible);
            home.AddChild("Help", OzVisibility.Visible, "").AddChildTypeWithInitParam("About", typeof(Page_About), new[] { OzAppLabeling_Notepad.Instance }, OzVisibility.Hidden, "OzekiLogo_top_menu.svg");

            return home;
        }

        public override bool IsMultiInstance()
        {
            return true;
        }

        /// <summary>
        /// URL pattern for instance selection.
        /// </summary>
        /// <returns></returns>
        public override string InstanceMatchPattern()
        {
            // Escaped regex over the app URL. With AppName "Notepad" it matches "/Notepad/?a=Home"
            // on its own, or followed by "&File=File__" and any characters up to the next '&'.
            return "\\/" + AppName + "\\/\\?a=Home(&File=File__[^&]*)?";
        }

        protected override OzApplicationInstance CreateApplicationInstance(OzHttpRequestParamsBasic r, OzApplicationInstanceType type = OzApplicationInstanceType.Default)
        {
            OzApplicationInstance app = base.CreateApplicationInstance(r, type);

            // Without a base instance or URL nothing is created. Without a File parameter, the
            // base instance is returned without a file name.
            if (app == null || string.IsNullOrEmpty(app.URL))
                return null;

            string fileName;
            if (!r.RequestParamList.TryGetValue("File", out fileName))
                return app;
            try
            {
                // The File value has its leading File__ characters trimmed and is Base64-decoded
                // to an absolute path. If that names an existing file, the instance takes the file
                // name; a path ending in notes.txt gives Name "notes.txt". A decoding failure is
                // swallowed and the default name is kept.
                string fileAbsolutePath = fileName.TrimStart("File__".ToCharArray()).DecodeFromBase64String();
                if (!string.IsNullOrEmpty(fileAbsolutePath) && File.Exists(fileAbsolutePath))
                {
                    app.Name = Path.GetFileName(fileAbsolutePath);
                }
            }
            catch
            {
                // Invalid name requested
            }
            return app;
        }

        /// <summary>
        /// Create pages
        /// </summary>
        public override void CreatePages()
        {

            // The root page is created first. The home container is hung under File/Home, and that
            // node is handed to the app menu so it reaches the same Page_Notepad_Home and can
            // target its ID. No toolbar is used.
            CreateRootPage();

            OzGPC_SessionCointerNotepadHome goal = new OzGPC_SessionCointerNotepadHome(OzSessionType.PartialSingleton);

            OzGPC_SessionContainer<OzGPC_TitleBarNotepad> titleBar = new OzGPC_SessionContainer<OzGPC_TitleBarNotepad>(OzSessionType.PartialSingleton, this);

            OzGSN fileButton = AppSitemap.AddChild("File", OzVisibility.Hidden, "").AddChild("Home", goal, OzVisibility.Hidden, "Home.svg");

            OzGPC_SessionContainer<OzGPC_AppMenuNotepad> appMenu = new OzGPC_SessionContainer<OzGPC_AppMenuNotepad>(OzSessionType.PartialSingleton, CreateMenu(), fileButton);
            AppSitemap.AddChild("Help", OzVisibility.Hidden, "")
                   .AddChildTypeWithInitParam("About", typeof(Page_About), new[] { OzAppLabeling_Notepad.Instance }, OzVisibility.Hidden, "OzekiLogo_top_menu.svg");
            AppSitemap.SetTitle(titleBar);
            AppSitemap.SetToolbar(null);
            AppSitemap.SetMenu(appMenu);
        }

        #endregion Methods
    }
}
