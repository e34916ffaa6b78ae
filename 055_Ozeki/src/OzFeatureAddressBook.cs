/*
 * Provides the address-book feature as a lazily created singleton that depends on the web-server
 * feature. Its initialize step configures the address-book app and installs it if needed. Sitemap
 * setup queues a background job that redirects old details pages of address-book subtypes. Type
 * registration assigns the type selectors, details page names and link ID names for books and
 * contacts.
 */
using Ozeki;

namespace Ozeki
{
    [OzA_NiceTypeName("Address book")]
    public class OzFeatureAddressBook : OzFeature
    {
        public const string PageName_Addressbooks = "Addressbook";
        public const string PageName_ContactDetails = "ContactDetails";
        public const string IDName_Contact = "ContactID";
        /// <summary>
        /// Read from the OzAddressBook entity description, so it returns "AddressBookDetails" only
        /// after DoRegisterTypes has set that page name.
        /// </summary>
        public string PageName_AddressBookDetails
        {
            get
            {
                return OzEntityDescription<OzAddressBook>.Get.DetailsPageName;
            }
        }
        // Singleton
        private static OzFeatureAddressBook _instance;
        private static readonly object _sync = new object();
        /// <summary>
        /// Double-checked creation: the second null check inside the lock stops two threads that
        /// both saw null from creating separate instances.
        /// </summary>
        public static OzFeatureAddressBook Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance != null)
                        {
                            return _instance;
                        }

                        _instance = new OzFeatureAddressBook();
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Protected, so code outside derived types must go through Instance.
        /// </summary>
        protected OzFeatureAddressBook() { }

        #region Feature impl

        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[]
            {
                OzFeatureWebserver.Instance,
            };
        }

        protected override void DoInitialize()
        {
            // The app is kept off the desktop and placed under Administrative Tools before
            // InstallIfNotInstalled is called.
            OzAppAddressBook.Instance.CanInstallOnDesktop = false;
            OzAppAddressBook.Instance.StartmenuSubfolder = "Administrative Tools";
            OzAppMan_Installed.Instance.InstallIfNotInstalled(OzAppAddressBook.Instance);
        }

        protected override void DoAddSitemapNodes()
        {
            SetupRedirections();
        }

        private void SetupRedirections()
        {
            // Queued as a CPU_Async background job under a fixed name, so sitemap setup does not
            // wait for the redirections.
            OzFeatureBackground.Instance.Run("OzFeatureAddressbook/setupRedirections", OzJobClass.CPU_Async,
            () => {
                // Redirect old details pages to new
                OzFeature.RedirectDetailsPagesOfChildTypes(typeof(OzAddressBook));
            });
        }

        protected override void DoRegisterTypes()
        {
            OzEntityDescription.Create(typeof(OzAddressBook)).TypeSelector = typeof(OzGPC_EntityTypeSelector_AddressBook);
            OzEntityDescription.Create(typeof(OzAddressBookWithAttachment)).TypeSelector = typeof(OzGPC_EntityTypeSelector_AddressBook_Import);
            // Details pages of books and contacts: a book is named by "id" in their links, a
            // contact by "ContactID"; the book manager is not named (it is the only one).
            OzEntityDescription.Create(typeof(OzAddressBook)).DetailsPageName = "AddressBookDetails";
            OzEntityDescription.Create(typeof(OzContact)).DetailsPageName = PageName_ContactDetails;
            OzEntityDescription.Create(typeof(OzContact)).IDName = IDName_Contact;
            OzEntityDescription.Create(typeof(OzContactDialer)).DetailsPageName = PageName_ContactDetails;
            OzEntityDescription.Create(typeof(OzContactDialer)).IDName = IDName_Contact;
            OzEntityDescription.Create(typeof(OzAddressbookManager)).IDName = null;
        }
        #endregion
    }
}
