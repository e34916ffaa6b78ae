/*
 * Defines the SMS messenger application as a lazily created singleton that registers its menu
 * pages, toolbar buttons and access rule through the OzApp hooks, and names the labeling object
 * that holds its branding. The class only declares pages, icons and the page-name constants that
 * the menu and toolbar share. Starting and stopping the app does nothing here. Only the system
 * users group is added to the sitemap's allowed groups.
 */
using System.Runtime.Serialization;



namespace Ozeki
{
	[DataContract(Name = "OzAppSMSMessenger", Namespace = "Ozeki")]
	public class OzAppSMSMessenger : OzApp
	{
        #region Singleton pattern
        private static readonly object sync = new object();

        private static OzAppSMSMessenger _instance;

        public static OzAppSMSMessenger Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzAppSMSMessenger();
                        }
                    }
                }

                return _instance;
            }
        }


        private OzAppSMSMessenger()
        { }

        /// <summary>
        /// After the base class loads or creates an app object, that object becomes the singleton,
        /// so Instance returns the object the framework built even if the lazy getter never ran;
        /// being sealed, this override cannot be replaced in a subclass.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            _instance = this;
        }
        #endregion Singleton pattern


        public override string AppName { get { return "SMS Messenger"; } }
        public override string Icon { get { return "OzIcon_Essentials/smartphone-10.svg"; } }
        protected override void SetupAccess() { this.AppSitemap.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupSystemUsers); }
        /// <summary>
        /// Links the app to its labeling singleton, which this access creates on first use.
        /// </summary>
        protected override OzAppLabeling DefaultLabel() { return OzAppLabeling_SMSMessenger.Instance; }
        protected override void StartApp() { }
        protected override void StopApp() { }

        public const string ColorEditorBackground = "#efefef";
        public const string ColorComposerBackground = "#aabff7";

        public const string Icon_Batch = "smsmessenger_checklist.svg";
        public const string Icon_Templates = "smsmessenger_template.svg";
        public const string Icon_SenderID = "smsmessenger_senderid.svg";

        /// <summary>
        /// These names serve both as menu entry names in CreateGuiPages and as toolbar icon keys in
        /// CreateToolbarButtons, so renaming one changes both places.
        /// </summary>
        public const string PageName_Send = "Send";
        public const string PageName_Batch = "Batch";
        public const string PageName_Templates = "Templates";
        public const string PageName_SenderIDs = "SenderIDs";
        public const string PageName_Addressbooks = "Contacts";


        /// <summary>
        /// Builds three menus: File holds Home and Batch; Edit holds the contacts, templates and
        /// sender ID pages; Help holds About. Each entry is registered by page type together with
        /// its visibility and icon.
        /// </summary>
        protected override void CreateGuiPages()
        {
            var menuFile = AppSitemap.AddChild("File", OzVisibility.Visible);
            menuFile.AddChildType("Home", typeof(Page_SMSMessenger_Home), OzVisibility.Visible, "Home.svg");
            menuFile.AddChildType(PageName_Batch, typeof(Page_SMSMessenger_BatchHost), OzVisibility.Visible, Icon_Batch);

            var menuEdit = AppSitemap.AddChild("Edit", OzVisibility.Visible);
            menuEdit.AddChildType(PageName_Addressbooks, typeof(Page_SMSMessenger_Addressbooks), OzVisibility.Visible, "img_addressbook.svg");
            menuEdit.AddChildType(PageName_Templates, typeof(Page_SMSMessenger_Templates), OzVisibility.Visible, Icon_Templates);
            menuEdit.AddChildType(PageName_SenderIDs, typeof(Page_SMSMessenger_SenderIDs), OzVisibility.Visible, Icon_SenderID);
            
            var menuHelp = AppSitemap.AddChild("Help", OzVisibility.Visible);
            // About is the only page given an init parameter: the app itself, passed as a
            // one-element array.
            menuHelp.AddChildTypeWithInitParam("About", typeof(Page_About), new[] { this }, OzVisibility.Visible, "Info.svg");
        }
        
        protected override void CreateToolbarButtons()
        {
            // Every toolbar button targets the app's root path built from AppName, so changing
            // AppName changes where all the buttons point.
            var mappedPagePath = "/" + AppName;
            Toolbar.AddIcon
            (
            "Home",
            new OzGPC_ToolbarButton
            (
            "Home.svg",
            "Home"
            ),
            targetPage: mappedPagePath
            );
            
            // Separators split the buttons into four groups: Home; New and Contacts; Templates and
            // Sender IDs; About.
            Toolbar.AddSeparator();

            Toolbar.AddIcon
            (
            "Home",
            new OzGPC_ToolbarButton
            (
            "write.svg",
            "New"
            ),
            targetPage: mappedPagePath
            );
            
            Toolbar.AddIcon
            (
            PageName_Addressbooks,
            new OzGPC_ToolbarButton
            (
            "img_addressbook.svg",
            PageName_Addressbooks
            ),
            targetPage: mappedPagePath
            );

            Toolbar.AddSeparator();
            
            Toolbar.AddIcon
            (
            PageName_Templates,
            new OzGPC_ToolbarButton
            (
            Icon_Templates,
            PageName_Templates
            ),
            targetPage: mappedPagePath
            );
            
            Toolbar.AddIcon
            (
            PageName_SenderIDs,
            new OzGPC_ToolbarButton
            (
            Icon_SenderID,
            PageName_SenderIDs
            ),
            targetPage: mappedPagePath
            );

            Toolbar.AddSeparator();
            
            Toolbar.AddIcon
            (
            "About",
            new OzGPC_ToolbarButton
            (
            "Info.svg",
            "About"
            ),
            targetPage: mappedPagePath
            );
        }
    }
}
