/*
 * Web page that shows every non-hidden store product as a preview tile, each linking to the
 * install action for that product. The constructor builds the tiles and subscribes to product
 * added and deleted events, which rebuild them; Dispose removes those subscriptions. Each build
 * also queues a background job that downloads each product's description, changelog and how-to-buy
 * pages into per-product stores keyed by product ID. Index registers the user's account with the
 * stores once per page instance and refreshes the store when no download is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Ozeki
{
    public class Page_ProductPreview : OzGPC_List
    {
        /// <summary>
        /// Set before the account lookup, so registration is tried at most once per page instance,
        /// even when the first session has no account.
        /// </summary>
        bool accountRegistered = false;

        public void collectUrlContent()
        {
            foreach (OzProduct product in OzStoreClientManager.Instance.GetProducts().Where(x => x.ProductHeader.IsHidden == false).ToList())
            {
                // The installer product is skipped by its exact header name.
                if (product.ProductHeader.Name == "Ozeki Installer") continue;

                if (string.IsNullOrEmpty(product.ProductHeader.DetailedDescriptionURL) == false)
                {
                    string content = null;

                    OzHttpClient.HttpDownload(product.ProductHeader.DetailedDescriptionURL, HTTPRequestMethod.GET, ref content);

                    // Each URL is downloaded on every run, but content is stored only when no
                    // entry exists yet for the product ID, so the first stored content is kept.
                    if (!OzDetailedDescriptionUrlManager.Instance.ContainsKey(product.ID))
                    {
                        OzDetailedDescriptionUrlManager.Instance.Add(new OzDetailedDescriptionUrl(product.ID, content));
                    }
                }

                if (string.IsNullOrEmpty(product.ProductHeader.ChangeLogURL) == false)
                {
                    string content = null;

                    OzHttpClient.HttpDownload(product.ProductHeader.ChangeLogURL, HTTPRequestMethod.GET, ref content);

                    if (!OzChangeLogUrlManager.Instance.ContainsKey(product.ID))
                    {
                        OzChangeLogUrlManager.Instance.Add(new OzChangeLogUrl(product.ID, content));
                    }
                }

                if (string.IsNullOrEmpty(product.ProductHeader.HowToBuyURL) == false)
                {
                    string content = null;

                    OzHttpClient.HttpDownload(product.ProductHeader.HowToBuyURL, HTTPRequestMethod.GET, ref content);

                    if (!OzHowToBuyUrlManager.Instance.ContainsKey(product.ID))
                    {
                        OzHowToBuyUrlManager.Instance.Add(new OzHowToBuyUrl(product.ID, content));
                    }
                }
            }
        }

        public override OzHttpRespPage Index(OzHttpRequestParams requestParams)
        {
            registerAccountInAppStoreIfTimeIsUp(requestParams.Session);
            refreshIfNoDownloadInProgress();

            return base.Index(requestParams);
        }

        void refreshIfNoDownloadInProgress()
        {
            // A refresh is skipped while any download is queued.
            if (OzDownloadManager.Instance.Count != 0) return;

            OzAppStore.Instance.PerformRefreshSynchronized();
        }

        void registerAccountInAppStoreIfTimeIsUp(OzHttpSession session)
        {
            if (accountRegistered == true) return;
            accountRegistered = true;

            OzValmeNia acc = OzValmeNiaManager.Instance.GetAccount(session);
            if (acc == null) return;

            OzFeatureBackground.Instance.BackgroundThreadNetwork.RunJobAsync("Page_ProductPreview/registerAccountInAppStoreIfTimeIsUp", () =>
            {
                OzAppStore.Instance.registerAccountInStores(acc);
            });
        }

        public Page_ProductPreview()
        {
            this.InitProductSelector();
            this.AddClass("ProductPreviewGrid");

            OzProductForInstallManager.Instance.OnItemAdded += Instance_OnItemAddedAndDeleted;
            OzProductForInstallManager.Instance.OnItemDeleted += Instance_OnItemAddedAndDeleted;
        }

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> headEl = base.HeadElements();

            headEl.Add(new OzHtmlHead_CSS("ProductPreviewGrid.css"));

            return headEl;
        }

        void Instance_OnItemAddedAndDeleted(object sender, OzEventArgs<OzProduct> e)
        {
            // The tiles are cleared and rebuilt from the current product list, which also queues a
            // new URL content download.
            base.Clear(false);
            this.InitProductSelector();
            this.Refresh();
        }
        private void InitProductSelector()
        {
            var list = OzStoreClientManager.Instance.GetProducts().Where(x => x.ProductHeader.IsHidden == false);
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("Page_ProductPreview/InitProductSelector", collectUrlContent);

            foreach (OzProduct product in list)
            {
                if (product == null) continue;

                // Link carries the product ID plus a random string, so each build gives a
                // different URL.
                string url = "?a=ProductInstall&ProductID=" + product.ID + CyneTraStrings.NoCacheRandomString();

                OzGPC_ProductPreview preview = new OzGPC_ProductPreview(product);

                OzGPC_Hyperlink hl = new OzGPC_Hyperlink(url, preview, OzTargetPage._self);
                hl.AddClass("ProductSelectorHyperlink");

                base.Add(hl);
            }
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            // An empty product list only queues a refresh on the network thread; the page is still
            // built from the current, empty list.
            UpdateProductListIfEmpty();
            base.IndexB(r);
        }

        void UpdateProductListIfEmpty()
        {
            if (OzProductForInstallManager.Instance.Count > 0) return;

            OzFeatureBackground.Instance.BackgroundThreadNetwork.RunJobAsync("Page_ProductPreview/UpdateProductListIfEmpty", () =>
            {
                OzAppStore.Instance.PerformRefreshSynchronized();
            }
            );
        }

        public override void Dispose()
        {
            // IsDisposed is checked again inside the lock, so two callers that race here cannot
            // both unsubscribe and dispose.
            if (IsDisposed) return;

            lock (SYNC)
            {
                if (IsDisposed) return;

                OzProductForInstallManager.Instance.OnItemAdded -= Instance_OnItemAddedAndDeleted;
                OzProductForInstallManager.Instance.OnItemDeleted -= Instance_OnItemAddedAndDeleted;

                base.Dispose();
            }
        }

    }
}
