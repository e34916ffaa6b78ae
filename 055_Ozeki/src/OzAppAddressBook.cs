/*
 * Defines the Address Book application: its fixed name, slogan, icon and labeling, a shared
 * instance, and the site map, menu and toolbar that its pages hang under. CreatePages builds a
 * hidden site map node named after AppName and restricts it to administrators and system users. It
 * then attaches the title bar, menu and toolbar, and adds the Home, About and Export pages plus
 * the contact and address book details pages.
 */
namespace Ozeki
{
    using System.Runtime.Serialization;

    [DataContract(Name = "OzAppAddressBook", Namespace = "Ozeki")]
    public class OzAppAddressBook : OzApp
    {
        /// <summary>
        /// Hides the base constant. The labeling class and this class both use it as their icon.
        /// </summary>
        public new const string Desktop_icon = "AddressBook_desktop.svg";

        /// <summary>
        /// The lock object is created in the static constructor, before Instance can be used.
        /// </summary>
        static OzAppAddressBook()
        {
            _sync = new object();
        }

        #region OzAttributeProperties

        public override string AppName
        {
            get
            {
                return "Address Book";
            }
        }

        public override string Slogen
        {
            get
            {
                return "Manage your contacts";
            }
        }

        public override string Icon
        {
            get
            {
                return OzAppAddressBook.Desktop_icon;
            }
        }
        public override string BrandName
        {
            get
            {
                return string.Empty;
            }
        }

        public override OzMessagingModeType MessagingMode
        {
            get
            {
                return OzMessagingModeType.Mod_Execute_Normal;
            }
        }

        #endregion


        protected override OzAppLabeling DefaultLabel()
        {
            return OzAppLabeling_AddressBook.Instance;
        }

        private static readonly object _sync;
        private static OzAppAddressBook _instance;
   
        /// <summary>
        /// Created lazily with double-checked locking under _sync. PerformInitLoadedOrCreated2 can
        /// later replace it.
        /// </summary>
        public static OzAppAddressBook Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzAppAddressBook();
                        }
                    }
                }

                return _instance;

            }
        }
        #region Pages

        public const string PageName_AddressBookAbout = "About";
        public const string PageName_AddressBookExport = "Export";

        #endregion
        /// <summary>
        /// Points Instance at the object the framework has just loaded or created, so later lookups
        /// return that object.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            _instance = this;
        }

   

        public override OzGSN CreateMenu()
        {
            // The root is named "Home" and prefixed with AppName. Home and About are grouped under
            // File and Help, and this app is passed to the About page.
            var menu = new OzGSN("Home");

            menu.Prefix = AppName;
            //File
            menu.AddChild("File", OzVisibility.Visible).AddChildType("Home", typeof(Page_Addressbook_Home), OzVisibility.Visible, "Home.svg");
            //Help
            menu.AddChild("Help", OzVisibility.Visible).AddChildTypeWithInitParam(PageName_AddressBookAbout, typeof(Page_About), new OzAppAddressBook[] { this }, OzVisibility.Visible, "OzekiLogo_top_menu.svg");

            return menu;
        }
        public override void CreatePages()
        {
            this.AppSitemap = OzSiteMap.Instance.AddChild(this.AppName, OzVisibility.Hidden);
            this.AppSitemap.Prefix = this.AppName;
            this.AppSitemap.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
            this.AppSitemap.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupSystemUsers);
            this.AppSitemap.SetTitle(new OzGPC_SessionContainer<OzGPC_TitleBarWithX>() { InitParam = new OzAppAddressBook[] { this } });
            this.AppSitemap.SetMenu(new OzGPC_AppMenu(this.CreateMenu()));
            this.AppSitemap.SetToolbar(new OzGPC_ToolbarForAddressBook());




            // The { true } init parameter matches Page_Addressbook_Home's bool constructor, so
            // this Home page lists the global address books. About is hidden here and is reached
            // through the Help menu.
            this.AppSitemap.AddChildTypeWithInitParam("Home", typeof(Page_Addressbook_Home), new object[] { true }, OzVisibility.Visible);
            this.AppSitemap.AddChildTypeWithInitParam(PageName_AddressBookAbout, typeof(Page_About), new OzAppAddressBook[] { this }, OzVisibility.Hidden);
            this.AppSitemap.AddChildType(PageName_AddressBookExport, typeof(Page_AddressbookExport), OzVisibility.Visible);

            this.AppSitemap.AddDetailsPage<OzContact>(typeof(Page_ContactDetails), true);
            this.AppSitemap.AddDetailsPage<OzAddressBook>(true);
        }
    }
}
