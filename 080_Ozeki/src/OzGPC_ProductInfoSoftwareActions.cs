/*
 * Picks one big button from the installed state of the exact NamePlusVersion: Open when it is
 * installed, Update when an older version is, nothing when a newer one is, and Install otherwise.
 * The checks run in that order and each one ends the constructor.
 */
namespace Ozeki {
	public class OzGPC_ProductInfoSoftwareActions : OzGPC_List {
		public OzGPC_ProductInfoSoftwareActions(OzProductInfoOnStoreServer productInfo) {
			string namePlusVersion = productInfo.NamePlusVersion;

			if (OzInstalledManager.Instance.IsInstalled(namePlusVersion)) {
				displayOpen();
				return;
			}

			if (OzInstalledManager.Instance.IsPreviousVersionInstalled(namePlusVersion)) {
				displayUpdate();
				return;
			}

			if (OzInstalledManager.Instance.IsNewerVersionInstalled(namePlusVersion)) {
				return;
			}

			displayInstall();
		}

		private void displayOpen() {
			OzGPC_Button buttonOpen = createButton("Open","OzGreenControlButton OzControlButton");
			Add(buttonOpen);
		}

		private void displayUpdate() {
			OzGPC_Button buttonOpen = createButton("Update", "OzBlueControlButton OzControlButton");
			Add(buttonOpen);
		}

		private void displayInstall() {
			OzGPC_Button buttonInstall = createButton("Install", "OzBlueControlButton OzControlButton");
			Add(buttonInstall);
		}

		private OzGPC_Button createButton(string label, string cssClass) {
			// Every button starts disabled here; nothing in this class enables it.
			OzGPC_Button buttonInstall = new OzGPC_Button(label) { Enabled = false };//disable when product is not in the inventory
			buttonInstall.AddClass("OzControlButtonBig");
			buttonInstall.AddClass(cssClass);
			return buttonInstall;
		}
	}
}
