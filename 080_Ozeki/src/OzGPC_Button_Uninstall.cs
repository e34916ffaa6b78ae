/*
 * Provides an Uninstall button for one installed product. A click disables and redraws the button,
 * then hands the product to the uninstall queue on a background CPU job and stops further event
 * propagation.
 */
namespace Ozeki {
	public class OzGPC_Button_Uninstall : OzGPC_Button {
		private readonly OzProductSoftware _productInstalled;

		public OzGPC_Button_Uninstall(OzProductSoftware productInstalled) : this(productInstalled, null) {
		}

		public OzGPC_Button_Uninstall(OzProductSoftware productInstalled, string htmlClass) : base("Uninstall") {
			this._productInstalled = productInstalled;
			AddClass(htmlClass);
		}

		public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e) {
			// Disabled before queuing so a second click cannot queue the same product again.
			Enabled = false;
			Refresh();
			OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync(nameof(OzGPC_Button_Uninstall) + "/" + nameof(CallOnClick), () => {
				// NOTE: if uninstalling fails, the user must restart the service to try uninstall again
				OzUninstallManager.Instance.AddToQueue(_productInstalled);
			});
			return OzEventPropagation.Kill;
		}
	}

}
