/*
 * Provides a Save to Firefox button for one certificate config. A click calls SaveToFirefox and
 * then shows a browser alert; with a null config the click does nothing.
 */
namespace Ozeki
{
	public class OzGPC_Button_SaveCertificateToFirefox : OzGPC_Button
	{
		private OzCertificate _config;

		public OzGPC_Button_SaveCertificateToFirefox(OzCertificate config) : base("Save to Firefox")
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
				_config.SaveToFirefox();
				e.Session.Execute("alert('Certificate saved to Firefox.')");
			}
			return OzEventPropagation.Continue;
		}
	}
}
