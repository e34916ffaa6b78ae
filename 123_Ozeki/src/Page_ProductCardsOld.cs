/*
 * An older product grid that lists each store product whose header is not hidden. Each product
 * becomes a card wrapped in a hyperlink to the product install page, opened in a new tab. The
 * cards are rebuilt and refreshed when the product-for-install manager adds or deletes an item,
 * and dispose removes those handlers. Each build also starts a background job that downloads each
 * product's description, change log and how-to-buy pages and stores the content by product ID.
 * Index refreshes at once when no download is queued, and IndexB refreshes in the background when
 * no installable product is known.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
	public class Page_ProductCardsOld : OzGPC_List
	{
		private bool accountRegistered;

		public Page_ProductCardsOld()
		{
			InitProductSelector();

			AddClass("ProductPreviewGrid");

			OzProductForInstallManager.Instance.OnItemAdded += Instance_OnItemAddedAndDeleted;
			OzProductForInstallManager.Instance.OnItemDeleted += Instance_OnItemAddedAndDeleted;
		}

		protected override List<OzHtmlHead> HeadElements()
		{
			var list = base.HeadElements();

			list.Add(new OzHtmlHead_CSS("ProductPreviewGrid.css"));

			return list;
		}

		private void Instance_OnItemAddedAndDeleted(object sender, OzEventArgs<OzProduct> e)
		{
			// Clear removes the existing hyperlinks so the rebuild does not list products twice.
			Clear();
			InitProductSelector();

			Refresh();
		}

		private void InitProductSelector()
		{
            IEnumerable<OzProduct> products = OzStoreClientManager.Instance.GetProducts().Where( x => !x.ProductHeader.IsHidden );

			// The content download starts before the cards are built and runs alongside them; the
			// cards do not wait for it.
			OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("Page_ProductPreview/InitProductSelector", collectUrlContent);

            foreach (var product in products)
            {
                // A null product is skipped so it does not stop the remaining cards from being
                // built.
                if (product == null)
                {
                    continue;
                }

                string productDetailsLinkUrl = "?a=ProductInstall&ProductID=" + product.ID + CyneTraStrings.NoCacheRandomString();

                var pr = new OzGPC_ProductCard(product, "Let's take a look");

                OzGPC_Hyperlink l = new OzGPC_Hyperlink(productDetailsLinkUrl, pr, OzTargetPage._blank);
                l.AddClass("ProductSelectorHyperlink");
                Add<OzGPC_Hyperlink>(l);
            }
        }

		public override void IndexB(OzHttpRequestParams r)
		{
			UpdateProductListIfEmpty();
			base.IndexB(r);
		}

		private void UpdateProductListIfEmpty()
		{
			// Only an empty manager starts the background refresh; with one or more products the
			// request renders as it is.
			if (OzProductForInstallManager.Instance.Count > 0)
			{
				return;
			}

			OzFeatureBackground.Instance.BackgroundThreadNetwork.RunJobAsync("Page_ProductPreview/UpdateProductListIfEmpty",
				() =>
				{
					OzFeatureInstaller.Instance.PerformRefreshSynchronized();
				});
		}

		public override void Dispose()
		{
			if (IsDisposed)
			{
				return;
			}

			lock (SYNC)
			{
				if (IsDisposed)
				{
					return;
				}

				OzProductForInstallManager.Instance.OnItemAdded -= Instance_OnItemAddedAndDeleted;
				OzProductForInstallManager.Instance.OnItemDeleted -= Instance_OnItemAddedAndDeleted;

				base.Dispose();
			}
		}

	    public void collectUrlContent()
        {
            IEnumerable<OzProduct> products = OzStoreClientManager.Instance.GetProducts().Where(x=>!x.ProductHeader.IsHidden);
            foreach (var p in products)
            {
                // The installer product, matched by exact header name, gets no extra pages
                // fetched.
                if (p.ProductHeader.Name == "Ozeki Installer")
                    continue;

                if (!String.IsNullOrEmpty(p.ProductHeader.DetailedDescriptionURL))
                {
                    string _url, _content;
                    // The page is always downloaded, but it is stored only when this product ID
                    // has no entry yet, so an existing entry keeps its earlier content.
                    OzHttpClient.HttpDownload(p.ProductHeader.DetailedDescriptionURL, HTTPRequestMethod.GET, out _content, out _url);
                    if(!OzDetailedDescriptionUrlManager.Instance.ContainsKey(p.ID))
                        OzDetailedDescriptionUrlManager.Instance.Add(new OzDetailedDescriptionUrl(p.ID, _content));
                }

                if (!String.IsNullOrEmpty(p.ProductHeader.ChangeLogURL))
                {
                    string _url, _content;
                    OzHttpClient.HttpDownload(p.ProductHeader.ChangeLogURL, HTTPRequestMethod.GET, out _content, out _url);
                    if (!OzChangeLogUrlManager.Instance.ContainsKey(p.ID))
                        OzChangeLogUrlManager.Instance.Add(new OzChangeLogUrl(p.ID, _content));
                }

                if (!String.IsNullOrEmpty(p.ProductHeader.HowToBuyURL))
                {
                    string _url, _content;
                    OzHttpClient.HttpDownload(p.ProductHeader.HowToBuyURL, HTTPRequestMethod.GET, out _content, out _url);
                    if (!OzHowToBuyUrlManager.Instance.ContainsKey(p.ID))
                        OzHowToBuyUrlManager.Instance.Add(new OzHowToBuyUrl(p.ID, _content));
                }
            }
        }

		public override OzHttpRespPage Index(OzHttpRequestParams r)
		{
			registerAccountInAppStoreIfTimeIsUp(r.Session);
			refreshIfNoDownloadInProgress();

			return base.Index(r);
		}

		private void refreshIfNoDownloadInProgress()
		{
			if (OzDownloadManager.Instance.Count != 0)
			{
				return;
			}

			OzFeatureInstaller.Instance.PerformRefreshSynchronized();
		}

		private void registerAccountInAppStoreIfTimeIsUp(OzHttpSession session)
		{
			// The account lookup runs only on the first Index call of this page instance.
			if (accountRegistered)
			{
				return;
			}

			accountRegistered = true;

			OzValmeNiaManager.Instance.FindAccount(session);
		}
	}
}
