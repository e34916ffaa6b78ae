/*
 * Provides a button that adds one certificate config to the My store via SaveToMyStoreIfNotStored
 * and then shows a browser alert; with a null config the click does nothing.
 */
namespace Ozeki
{
	public class OzGPC_Button_SaveCertificateToMyStore : OzGPC_Button
	{
		private OzCertificate _config;

		public OzGPC_Button_SaveCertificateToMyStore(OzCertificate config) : base("Save to my store")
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
				_config.SaveToMyStoreIfNotStored();
				// The doubled backslash reaches JavaScript as \', so the alert shows 'My' in
				// quotes.
				e.Session.Execute("alert('Certificate saved to \\'My\\' store.')");
			}
			return OzEventPropagation.Continue;
		}
	}
}
