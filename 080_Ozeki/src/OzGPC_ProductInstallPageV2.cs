/*
 * Builds the version-two product page by filling an HTML template with install actions at the
 * INSTALLBUTTON placeholder. One constructor takes a local OzProduct and places the big software
 * buttons directly. The other takes store-server info and places an OzGPC_ProductActionsContainer,
 * which swaps its buttons once the product is downloaded. Both constructors add the start marker
 * comment before the template.
 */
using System.Collections.Generic;

namespace Ozeki {
	public class OzGPC_ProductInstallPageV2 : OzGPC_List {
		protected override List<OzHtmlHead> HeadElements() {
			List<OzHtmlHead> list = base.HeadElements();
			list.Add(new OzHtmlHead_CSS("ProductInstallPageV2.css"));
			list.Add(new OzHtmlHead_CSS("ProductInstallPage_TabPagesV2.css"));
			list.Add(new OzHtmlHead_CSS("TabControl.css"));
			return list;
		}

		public OzGPC_ProductInstallPageV2(OzProduct product) {
			init(product.ProductHeader.NamePlusVersion);
			setupContent(product);
		}

		public OzGPC_ProductInstallPageV2(OzProductInfoOnStoreServer productInfo) {
			init(productInfo.NamePlusVersion);
			setupContent(productInfo);
		}

		private void init(string namePlusVersion) {
			AddClass("productPage");
			addHTMLComment("Start " + namePlusVersion);
		}

		private void setupContent(OzProduct product) {
			var htmlTemplateContent = loadHTMLInstallPage(product);
			// A product that is not software reaches the button control as null.
			var installActions = createInstallActions(product as OzProductSoftware);
			setupContent(htmlTemplateContent,installActions);
		}

		private void setupContent(OzProductInfoOnStoreServer productInfo) {
			var htmlTemplateContent = loadHTMLInstallPage(productInfo);
			var installActions = createInstallActions(productInfo);
			setupContent(htmlTemplateContent, installActions);
		}

		private void setupContent(string htmlTemplate, OzGPC installActions) {
			OzGPC_Template page = new OzGPC_Template(htmlTemplate);
			page.Add("INSTALLBUTTON", installActions);
			Add(page);
		}

		private OzGPC createInstallActions(OzProductSoftware? product) {
			return new OzGPC_ProductSoftwareActions_BigButtons(product);
		}

		private OzGPC createInstallActions(OzProductInfoOnStoreServer productInfo) {
			return new OzGPC_ProductActionsContainer(productInfo);
		}

		/// <summary>
		/// Holds the first template text obtained, so later loads on this page return it without
		/// another cache or download call.
		/// </summary>
		string _htmlInstallPage;
		/// <summary>
		/// Tries the cache first, then a download; each success is stored in _htmlInstallPage.
		/// </summary>
		private string loadHTMLInstallPage(OzProductInfoOnStoreServer productInfo) {
			if (_htmlInstallPage != null) {
				return _htmlInstallPage;
			}

			if (OzStoreClient.DownloadFromCache(productInfo, out var htmlInstallPage)) {
				_htmlInstallPage = htmlInstallPage;
				return _htmlInstallPage;
			}

			if (OzStoreClient.DownloadHtmlInstallPage(productInfo, out var htmlInstallPage2)) {
				_htmlInstallPage = htmlInstallPage2;
				return _htmlInstallPage;
			}

			// On a failed download the out value is returned without being stored, so a later call
			// tries the cache and the download again.
			return htmlInstallPage2;
		}

		/// <summary>
		/// Same order and caching as the store-info overload, but keyed by the local product.
		/// </summary>
		private string loadHTMLInstallPage(OzProduct product) {
			if (_htmlInstallPage != null) {
				return _htmlInstallPage;
			}

			if (OzStoreClient.DownloadFromCache(product, out var htmlInstallPage)) {
				_htmlInstallPage = htmlInstallPage;
				return _htmlInstallPage;
			}

			if (OzStoreClient.DownloadHtmlInstallPage(product, out var htmlInstallPage2)) {
				_htmlInstallPage = htmlInstallPage2;
				return _htmlInstallPage;
			}

			return htmlInstallPage2;
		}

		private void addHTMLComment(string message) {
			var comment = $@"
<!-- -------------------------------------------------------------
--  {message}
-------------------------------------------------------------- -->
";
			base.Add(new OzGPC_HtmlRaw(comment));
		}
	}
}
