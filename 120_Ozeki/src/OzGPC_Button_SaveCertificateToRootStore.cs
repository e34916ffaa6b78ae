/*
 * Provides a button that adds one certificate config to the Root store via
 * SaveToRootStoreIfNotStored and then shows a browser alert; with a null config the click does
 * nothing.
 */
namespace Ozeki
{
	public class OzGPC_Button_SaveCertificateToRootStore : OzGPC_Button
	{
		private OzCertificate _config;

		public OzGPC_Button_SaveCertificateToRootStore(OzCertificate config) : base("Save to root store")
		{
			_config = config;
			this.AddClass("OzGreenControlButton OzControlButton");
			this.CSS.Box.Width = "135px";
			CSSUpdate();
		}

		public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
		{
			if (_config != null)
			{
				_config.SaveToRootStoreIfNotStored();
				// The doubled backslash reaches JavaScript as \', so the alert shows 'Root' in
				// quotes.
				e.Session.Execute("alert('Certificate saved to \\'Root\\' store.')");
			}
			return OzEventPropagation.Continue;
		}
	}
}
