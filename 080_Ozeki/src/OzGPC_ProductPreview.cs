/*
 * Builds a vertical preview card for one product: theme image, title, short description, optional
 * store line, version and a "Let's take a look" button, added in that order by Init. The title's
 * icon depends on the install state, and the card listens to either the install or the uninstall
 * manager event to match. When that event fires for this product, the card clears itself, reruns
 * Init, refreshes and swaps its subscription. This lets one card follow the product through
 * repeated installs and uninstalls.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_ProductPreview : OzGPC_List
    {
        public OzProduct Product { get; private set; }

        /// <summary>
        /// Keeps whatever head elements the base list returns and adds the card's own stylesheet to
        /// them.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            var headElements = base.HeadElements();

            headElements.Add(new OzHtmlHead_CSS("ProductPreview.css"));

            return headElements;
        }

        public OzGPC_ProductPreview(OzProduct product)
        {
            Product = product;
            Init();
        }

        /// <summary>
        /// Runs from the constructor and again after each install or uninstall event. The call
        /// order fixes the top-to-bottom order of items. The event handlers call Clear(false)
        /// before it so the items are not duplicated.
        /// </summary>
        private void Init()
        {
            Orientation = OzListItemType.Vertical;
            AddClass("previewWindow");
            CreateProductImage();
            CreateProductName();
            CreateProductDescription();
            CreateProductStore();
            CreateProductVersion();
            CreateLetsTakeALookButton();
        }

        private void CreateProductImage()
        {
            // If NamePlusVersionAsFileName returns "Demo_1_0", the theme image is cached under
            // "Demo_1_0_themeimage.png", and the image control is built from what the cache call
            // returns.
            var name = Product.ProductHeader.NamePlusVersionAsFileName()+"_themeimage.png";
            var productImage = new OzGPC_Image(OzEmbeddedResourceManager.CacheBase64ImageDataAsResource(name, Product.ProductHeader.ThemeImage));
            productImage.AddClass("productImage");
            Add(productImage);
        }

        private void CreateProductName()
        {
            // Non-software products and installed software show the title with a red heart and
            // listen for uninstall. Uninstalled software shows an update icon if an older version
            // is installed, or else the plain title, and listens for install.
            OzProductSoftware productSw = Product as OzProductSoftware;

            if(productSw==null || productSw.IsInstalled())
            {
                var namePlusHeart = getNameWithImage("heart_red.svg");
                Add(namePlusHeart);

                OzUninstallManager.Instance.OnProductUninstalled += UninstallManager_OnProductUninstalled;
            }
            else
            {
                if (!OzProductSoftwareInstalledManager.IsPreviousVersionInstalled(productSw))
                {
                    var name = new OzGPC_Label(Product.ProductHeader.Title, "22px", true);
                    name.AddClass("productNameList");
                    Add(name);
                }
                else
                {
                    var namePlusHeart = getNameWithImage("update_available.svg");
                    Add(namePlusHeart);
                }
                OzInstallManager.Instance.OnProductInstalled += InstallManager_OnProductInstalled;
            }
        }

        /// <summary>
        /// Wraps the title label and an icon in a horizontal list so the icon follows the title. It
        /// is used for both the heart and the update icon.
        /// </summary>
        OzGPC_List getNameWithImage(string resourceName)
        {
            var name = new OzGPC_Label(Product.ProductHeader.Title, "22px", true);
            var heart = getHeartImage(resourceName);

            var nameHeartList = new OzGPC_List();

            nameHeartList.Add(name);
            nameHeartList.Add(heart);

            nameHeartList.Orientation = OzListItemType.Horizontal;
            nameHeartList.ItemDistance = "10px;";

            nameHeartList.AddClass("productNameList");

            return nameHeartList;
        }

        OzGPC_Image getHeartImage(string resourceName)
        {
            var heart = new OzGPC_Image(resourceName);
            heart.AddClass("heart");
            return heart;
        }

        /// <summary>
        /// Events for other products are ignored. The handler removes itself before rebuilding,
        /// because the rebuilt card needs the install event instead.
        /// </summary>
        void UninstallManager_OnProductUninstalled(object sender, OzEventArgs<OzProductSoftware> e)
        {
            if(e.Item != Product)
            {
                return;
            }

            OzUninstallManager.Instance.OnProductUninstalled -= UninstallManager_OnProductUninstalled;

            Clear(false);
            Init();
            this.Refresh();
            // Init subscribes only to the install event when the new state is not installed; any
            // existing subscription is removed first so that only one remains.
            OzInstallManager.Instance.OnProductInstalled -= InstallManager_OnProductInstalled;
            OzInstallManager.Instance.OnProductInstalled += InstallManager_OnProductInstalled;
        }

        /// <summary>
        /// Only this product's install triggers a rebuild. This handler is removed first because
        /// the rebuilt card listens for uninstall.
        /// </summary>
        void InstallManager_OnProductInstalled(object sender, OzEventArgs<OzProductSoftware> e)
        {
            if (e.Item != Product)
            {
                return;
            }

            OzInstallManager.Instance.OnProductInstalled -= InstallManager_OnProductInstalled;

            Clear(false);
            Init();
            this.Refresh();
            // Init already subscribes to uninstall events if the product now counts as installed,
            // so any existing subscription is removed first to keep only one.
            OzUninstallManager.Instance.OnProductUninstalled -= UninstallManager_OnProductUninstalled;
            OzUninstallManager.Instance.OnProductUninstalled += UninstallManager_OnProductUninstalled;
        }

        private void CreateProductDescription()
        {
            OzGPC_Label description = new OzGPC_Label(Product.ProductHeader.ShortDescription);
            description.AddClass("productDescription");
            Add(description);
        }

        private void CreateProductStore()
        {
            // No store line appears when StoreName is null or empty, but the version line is
            // always added.
            if (string.IsNullOrEmpty(Product.ProductHeader.StoreName)) return;
            OzGPC_Label storeName = new OzGPC_Label("Store: " + Product.ProductHeader.StoreName);
            storeName.AddClass("productInfo");
            Add(storeName);
        }

        private void CreateProductVersion()
        {
            OzGPC_Label version = new OzGPC_Label("Version: " + Product.ProductHeader.Version);
            version.AddClass("productInfo");
            Add(version);
        }

        private void CreateLetsTakeALookButton()
        {
            // Lays out the checkmark before the text, 15px apart, inside a horizontal list that
            // itself carries the button styling.
            var buttonText = new OzGPC_Label("Let's take a look");
            buttonText.AddClass("takeAlook");
            var checkMarkImage = new OzGPC_Image("OzCheckmark.png");
            checkMarkImage.AddClass("checkmark");

            var listInButton = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "15px"
            };

            listInButton.AddClass("buttonList");

            listInButton.AddItems(new OzGPC[] { checkMarkImage, buttonText });

            listInButton.Class = "OzBlueControlButton OzControlButton";
            listInButton.AddClass("detailsButton");
            Add(listInButton);
        }

        /// <summary>
        /// IsDisposed is checked before and after taking SYNC, so concurrent calls dispose only
        /// once. Both handlers are removed because which one is subscribed depends on the last
        /// install state.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;

            lock (SYNC)
            {
                if (IsDisposed) return;

                if (Product != null && OzInstallManager.Instance != null)
                {
                    OzInstallManager.Instance.OnProductInstalled -= InstallManager_OnProductInstalled;
                }

                if (Product != null && OzUninstallManager.Instance != null)
                {
                    OzUninstallManager.Instance.OnProductUninstalled -= UninstallManager_OnProductUninstalled;
                }
                base.Dispose();
            }
        }
    }
}
