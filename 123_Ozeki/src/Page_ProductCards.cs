/*
 * The store's product card grid, rebuilt whenever a store client finishes downloading a non-empty
 * part list. It subscribes to every current store client and, through the store client manager's
 * add and delete events, to clients added later; dispose drops those subscriptions. A rebuild
 * takes the ordered product infos of all stores except the installer itself, and each card shows
 * install flags and links to the store product page. The constructor and each Index call also
 * start a feature refresh when the download queue is empty.
 */
using System.Linq;

namespace Ozeki
{
	public class Page_ProductCards : Page_ProductPreviewGrid
	{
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

				// Handlers are removed from the clients that exist now; a deleted client already
				// lost its handler in OzStoreClientManager_OnItemDeleted.
				unsubscribeFromStoreDownloadPartListCompleted();
				unsubscribeFromStoreClientManagerModifications();

				base.Dispose();
			}
		}

		private void subscribeForStoreClientManagerModifications()
		{
			OzStoreClientManager.Instance.OnItemAdded += OzStoreClientManager_OnItemAdded;
			OzStoreClientManager.Instance.OnItemDeleted += OzStoreClientManager_OnItemDeleted;
		}

		private void unsubscribeFromStoreClientManagerModifications()
		{
			OzStoreClientManager.Instance.OnItemAdded -= OzStoreClientManager_OnItemAdded;
			OzStoreClientManager.Instance.OnItemDeleted -= OzStoreClientManager_OnItemDeleted;
		}

		private void OzStoreClientManager_OnItemAdded(object sender, OzEventArgs<OzStoreClient> e)
		{
			if (e.Item == null)
			{
				return;
			}

			e.Item.OnDownloadPartListCompleted += Store_OnDownloadPartListCompleted;
		}

		private void OzStoreClientManager_OnItemDeleted(object sender, OzEventArgs<OzStoreClient> e)
		{
			if (e.Item == null)
			{
				return;
			}

			e.Item.OnDownloadPartListCompleted -= Store_OnDownloadPartListCompleted;
		}

		private void subscribeForStoreDownloadPartListCompleted()
		{
			foreach (var storeClient in OzStoreClientManager.Instance.Select().Query())
			{
				storeClient.OnDownloadPartListCompleted += Store_OnDownloadPartListCompleted;
			}
		}

		private void unsubscribeFromStoreDownloadPartListCompleted()
		{
			foreach (var storeClient in OzStoreClientManager.Instance.Select().Query())
			{
				storeClient.OnDownloadPartListCompleted -= Store_OnDownloadPartListCompleted;
			}
		}

		private void Store_OnDownloadPartListCompleted(object sender, OzEventArgs<int> e)
		{
			var store = sender as OzStoreClient;

			if (store == null)
			{
				return;
			}

			// A store that returned no product infos does not trigger a rebuild, so an empty reply
			// leaves the current cards unchanged.
			if (store.ProductInfos.Count == 0)
			{
				return;
			}

			updateProductCards();
		}

		private void updateProductCards()
		{
			var productInfos = (from productInfo in OzStoreClientManager.Instance.GetProductInfosOrdered()
				where productInfo.Name != "OzekiInstaller"
				select productInfo).ToList();

			UpdateProductCards(productInfos);
		}

		protected override string createProductLinkURL(OzProductInfoOnStoreServer productInfo)
		{
			// The random no-cache suffix makes each generated link different, so a cached product
			// page is not reused.
			return "?a=ProductOnStoreServer&ProductID=" + productInfo.ID + CyneTraStrings.NoCacheRandomString();
		}

		protected override OzGPC createProductCard(OzProductInfoOnStoreServer productInfo)
		{
			return new OzGPC_ProductCardSimpleWithInstallFlags(productInfo);
		}

		bool accountRegistered = false;

		public Page_ProductCards()
		{
			subscribeForStoreDownloadPartListCompleted();
			subscribeForStoreClientManagerModifications();
			refreshIfNoDownloadInProgress();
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
			// The account lookup runs once per page instance, on the first Index call, whatever
			// sessions later requests bring.
			if (accountRegistered)
			{
				return;
			}

			accountRegistered = true;

			OzValmeNiaManager.Instance.FindAccount(session);
		}
	}
}
