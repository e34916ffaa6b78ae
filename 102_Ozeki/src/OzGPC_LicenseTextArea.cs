/*
 * Text area whose editability follows the app's license: with a missing or expired license it is
 * disabled and read-only, and with an active one it is editable. The check runs at construction
 * and again before each render, so a license change applies on the next request.
 */
namespace Ozeki
{
	public class OzGPC_LicenseTextArea : OzGPC_TextArea
	{
		public OzGPC_LicenseTextArea() : base()
		{
			this.updateEnabledState();
		}

		private void updateEnabledState()
		{
			OzLicenseState licenseState = OzLicenseState.Activated;
			OzLicenseCode licenseCode = OzLicenseCodeManager.Instance.GetBestLicenseCode(FenreRaBulkMessenger.Instance.ProductCode);
			if (null == licenseCode)
			{
				licenseState = OzLicenseState.NotLicensed;
			}
			else if (licenseCode.IsExpired)
			{
				licenseState = OzLicenseState.Expired;
			}
			switch (licenseState)
			{
				case OzLicenseState.NotLicensed:
				case OzLicenseState.Expired:
					this.Enabled = false;
					this.IsReadOnly = true;
					break;
				case OzLicenseState.Activated:
					this.Enabled = true;
					this.IsReadOnly = false;
					break;
			}
		}

		public override void IndexB(OzHttpRequestParams r)
		{
			updateEnabledState();
			base.IndexB(r);
		}
	}
}
