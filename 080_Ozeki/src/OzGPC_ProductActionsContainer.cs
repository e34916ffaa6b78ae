/*
 * Shows the action buttons for a store product and swaps them once the product shows up in the
 * install manager. The constructor subscribes to OnItemAdded first and then looks the product up
 * by NamePlusVersion. A software match puts in the big product buttons and unsubscribes; otherwise
 * the store-info buttons stay until a later added item matches. Dispose also unsubscribes, so the
 * singleton stops calling this control.
 */
using System.Linq;

namespace Ozeki {
	public class OzGPC_ProductActionsContainer : OzGPC_Container {
		private readonly OzProductInfoOnStoreServer _productInfo;

		public OzGPC_ProductActionsContainer(OzProductInfoOnStoreServer productInfo) {
			_productInfo = productInfo;
			OzProductForInstallManager.Instance.OnItemAdded += OzProductForSaleManager_OnItemAdded;
			if (refreshButtonsIfProductDownloaded()) {
				return;
			}

			setProductInfoButtonsAsContent(productInfo);
		}

		private void OzProductForSaleManager_OnItemAdded(object? sender, OzEventArgs<OzProduct> e) {
			refreshButtonsIfProductDownloaded();
		}

		private bool refreshButtonsIfProductDownloaded() {
			OzProduct? product = OzProductForInstallManager.Instance.Select().Where(x => x.ProductHeader.NamePlusVersion == _productInfo.NamePlusVersion).FirstOrDefault();
			// A match that is not OzProductSoftware counts as not found, so the listener stays
			// subscribed and the next added item triggers another lookup.
			if (product == null || product is not OzProductSoftware software) {
				return false;
			}

			OzProductForInstallManager.Instance.OnItemAdded -= OzProductForSaleManager_OnItemAdded;
			setProductButtonsAsContent(software);
			return true;
		}

		private void setProductInfoButtonsAsContent(OzProductInfoOnStoreServer productInfo) {
			OzGPC_ProductInfoSoftwareActions buttons = new(productInfo);
			Content = buttons;
			this.Refresh();
		}

		private void setProductButtonsAsContent(OzProductSoftware software) {
			OzGPC_ProductSoftwareActions_BigButtons buttons = new(software);
			Content = buttons;
			this.Refresh();
		}

		public override void Dispose() {
			lock (SYNC) {
				if (IsDisposed) {
					return;
				}

				OzProductForInstallManager.Instance.OnItemAdded -= OzProductForSaleManager_OnItemAdded;
				base.Dispose();
			}
		}
	}
}
