/*
 * Builds the version-one product page for a local OzProduct: an HTML comment marker, a header row,
 * and a tab control below it. The header puts the theme image over a developer details table,
 * beside the title, version, description and install buttons. The tabs hold Description, Change
 * log and How to buy. Images are cached as embedded resources named from
 * NamePlusVersionAsFileName, and optional sections return null when their header field is empty.
 * Dispose releases the button control before the base list.
 */
using System;
using System.Collections.Generic;

namespace Ozeki {
	public class OzGPC_ProductInstallPageV1 : OzGPC_List {
		/// <summary>
		/// Set first in the constructor; every builder below reads its ProductHeader, so it must be
		/// assigned before createProductHeader runs.
		/// </summary>
		private OzProduct _product;

		OzGPC_Progress _progress;
		/// <summary>
		/// Assigned by createButtonInstall while the header is built, then disposed and cleared in
		/// Dispose.
		/// </summary>
		OzGPC_ProductSoftwareActions _buttonInstallAndOpen;

		/// <summary>
		/// Adds this page's two style sheets after the ones the base list supplies.
		/// </summary>
		protected override List<OzHtmlHead> HeadElements() {
			List<OzHtmlHead> list = base.HeadElements();
			list.Add(new OzHtmlHead_CSS("ProductInstallPageV1.css"));
			list.Add(new OzHtmlHead_CSS("ProductInstallPage_TabPagesV1.css"));
			return list;
		}

		public OzGPC_ProductInstallPageV1(OzProduct product) {
			_product = product;
			AddClass("productPage");
			addHTMLComment("Start " + _product.ProductHeader.NamePlusVersion);

			createProductHeader();
			createTabPages();
		}

		/// <summary>
		/// Wraps the message in an HTML comment and adds it as raw markup, so the page source
		/// carries a marker such as Start followed by the product's NamePlusVersion.
		/// </summary>
		private void addHTMLComment(string message) {
			var comment = $@"
<!-- -------------------------------------------------------------
--  {message}
-------------------------------------------------------------- -->
";
			base.Add(new OzGPC_HtmlRaw(comment));
		}

		/// <summary>
		/// Lays the header out horizontally, with image and developer details first and the title
		/// block second.
		/// </summary>
		private void createProductHeader() {
			OzGPC_List listProduct = new OzGPC_List();
			listProduct.Orientation = OzListItemType.Horizontal;
			listProduct.AddClass("pageHeader");
			listProduct.Add(createThemeImageWithDeveloperLabels());
			listProduct.Add(createProductTitleWithDescriptionAndInstallButton());
			Add(listProduct);
		}

		private OzGPC createThemeImageWithDeveloperLabels() {
			OzGPC_List themeAndDetailsList = new OzGPC_List();
			themeAndDetailsList.Orientation = OzListItemType.Vertical;
			themeAndDetailsList.AddClass("hlist");
			themeAndDetailsList.AddItems(createThemeImage(), createDeveloperLabels());
			return themeAndDetailsList;
		}

		private OzGPC createThemeImage() {
			// The theme image is cached under a resource name built from the product's file-name
			// form plus _themeimage.png, and the image control points at that resource.
			OzGPC zoomedImage = new OzGPC_Image(OzEmbeddedResourceManager.CacheBase64ImageDataAsResource($"{_product.ProductHeader.NamePlusVersionAsFileName()}_themeimage.png", _product.ProductHeader.ThemeImage));
			zoomedImage.AddClass("productImage");
			return zoomedImage;
		}

		/// <summary>
		/// Each helper returns a name control and a link control. Rows are added in a fixed order
		/// of developer, website, e-mail and store, and any pair whose second control is disabled
		/// produces no row.
		/// </summary>
		private OzGPC createDeveloperLabels() {
			OzGPC_Table table = new OzGPC_Table();
			createDeveloperLabel_BusinessName(out OzGPC columnLabel1, out OzGPC labelAsLink1);
			createDeveloperLabel_Webpage(out OzGPC columnLabel2, out OzGPC labelAsLink2);
			createDeveloperLabel_Email(out OzGPC columnLabel3, out OzGPC labelAsLink3);
			createDeveloperLabel_StoreName(out OzGPC columnLabel4, out OzGPC labelAsLink4);
			addContentToTableRow(table, columnLabel1, labelAsLink1);
			addContentToTableRow(table, columnLabel2, labelAsLink2);
			addContentToTableRow(table, columnLabel3, labelAsLink3);
			addContentToTableRow(table, columnLabel4, labelAsLink4);
			table.AddClass("details");
			return table;
		}

		/// <summary>
		/// A disabled second control means its source field was null, so the whole row, label
		/// included, is left out; otherwise one row with two styled cells is appended.
		/// </summary>
		private void addContentToTableRow(OzGPC_Table table, OzGPC name, OzGPC link) {
			if(link.Enabled==false) {
				return;
			}
			
			table.AddRow();
			OzGPC_TableData nameCell = new OzGPC_TableData(name);
			nameCell.AddClass("details-leftcol");
			table.AddCellToRow(nameCell);
			OzGPC_TableData linkCell = new OzGPC_TableData(link);
			linkCell.AddClass("details-rightcol");
			table.AddCellToRow(linkCell);
		}

		/// <summary>
		/// Unlike the other three helpers, this one never sets Enabled to false, and no null check
		/// guards SellerName or SellerUrl.
		/// </summary>
		private void createDeveloperLabel_BusinessName(out OzGPC name, out OzGPC link) {
			name = new OzGPC_Label("Developer: ", true);
			name.AddClass("nameLabel");
			OzGPC_Label urlLabel1 = new OzGPC_Label(_product.ProductHeader.SellerName);
			urlLabel1.AddClass("urlLabel");
			link = new OzGPC_Hyperlink(_product.ProductHeader.SellerUrl, urlLabel1, OzTargetPage._blank);
			link.AddClass("links");
		}

		private void createDeveloperLabel_Webpage(out OzGPC name, out OzGPC link) {
			// Placeholders are assigned first because out parameters must be set on every path,
			// including the early return below.
			name = new OzGPC_Label();
			link = new OzGPC_Hyperlink(null, "");
			if (_product.ProductHeader.ProductUrl == null) {
				link.Enabled = false;
				return;
			}

			// The display text may be shortened, but the hyperlink below still targets the full
			// ProductUrl.
			string webpageName = _product.ProductHeader.ProductUrl;
			if (webpageName.StartsWith("http://ozeki.example/"))
				webpageName = "www.ozeki.example";
			OzGPC_Label urlLabel2 = new OzGPC_Label(webpageName);
			urlLabel2.AddClass("urlLabel");
			name = new OzGPC_Label("Website: ", true);
			name.AddClass("nameLabel");
			link = new OzGPC_Hyperlink(_product.ProductHeader.ProductUrl, urlLabel2, OzTargetPage._blank);
			link.AddClass("links");
			link.AddClass("linkProduct");
		}

		private void createDeveloperLabel_Email(out OzGPC name, out OzGPC link) {
			name = new OzGPC_Label();
			link = new OzGPC_Hyperlink(null, "");
			if (_product.ProductHeader.ProductEmail == null) {
				link.Enabled = false;
				return;
			}

			name = new OzGPC_Label("E-mail: ", true);
			name.AddClass("nameLabel");
			OzGPC_Label urlLabel3 = new OzGPC_Label(_product.ProductHeader.ProductEmail);
			urlLabel3.AddClass("urlLabel");
			// The e-mail address itself becomes the hyperlink target, opened in a new page like
			// the other links.
			link = new OzGPC_Hyperlink(_product.ProductHeader.ProductEmail, urlLabel3, OzTargetPage._blank);
			link.AddClass("links");
			link.AddClass("linkProduct");
		}

		/// <summary>
		/// The second output here is a plain label, not a hyperlink, so the store row shows
		/// unlinked text; a null StoreName disables it so the row is dropped.
		/// </summary>
		private void createDeveloperLabel_StoreName(out OzGPC name, out OzGPC store) {
			name = new OzGPC_Label();
			store = new OzGPC_Label();
			if (_product.ProductHeader.StoreName == null) {
				store.Enabled = false;
				return;
			}

			name = new OzGPC_Label("Store: ", true);
			name.AddClass("nameLabel");
			store = new OzGPC_Label(_product.ProductHeader.StoreName);
			store.AddClass("links");
		}

		private OzGPC createProductTitleWithDescriptionAndInstallButton() {
			OzGPC_Label title = new OzGPC_Label(_product.ProductHeader.Title, true);
			title.AddClass("headers");
			OzGPC_Label version = new OzGPC_Label(_product.ProductHeader.Version, true);
			version.AddClass("version");
			OzGPC_Label description = new OzGPC_Label(_product.ProductHeader.Description);
			description.AddClass("text");
			// Left alignment is set through the CSS object and only takes effect on the control
			// once CSSUpdate is called.
			description.CSS.Text.TextAlign=  TextAlign.Left;
			description.CSSUpdate();
			// Must run before AddItems below, because it assigns _buttonInstallAndOpen, which that
			// call places in the list.
			createButtonInstall();
			OzGPC_List titleDescriptionButtonListProduct = new OzGPC_List();
			titleDescriptionButtonListProduct.Orientation = OzListItemType.Vertical;
			titleDescriptionButtonListProduct.ItemDistance = "3%";
			titleDescriptionButtonListProduct.AddClass("listProduct");
			titleDescriptionButtonListProduct.AddItems(title, version, description, _buttonInstallAndOpen, _progress);
			return titleDescriptionButtonListProduct;
		}

		private void createButtonInstall() {
			// The as cast yields null when the product is not software, and that null is passed on
			// to the button control.
			_buttonInstallAndOpen = new OzGPC_ProductSoftwareActions_BigButtons(_product as OzProductSoftware);
		}

		private void createProgressBar() {
			int length = getDependencyCount() + 1;//plus one for the installed software to count
			_progress = new OzGPC_Progress(length) {
				ProgressColor = "#156cc2",//darkblue
				ProgressBackgroundColor = "#dedede" //gray
			};
			_progress.CSS.Box.Visibility = BoxVisibility.Hidden;
			_progress.CSS.Box.MaxWidth = "80px";
			_progress.CSS.Box.Height = "10px";
			_progress.CSS.Box.MarginTop = "2%";
			_progress.CSSUpdate();
		}

		private void resetProgressBar() {
			_progress.Progress = 0;
			_progress.CSS.Box.Visibility = BoxVisibility.Visible;
			_progress.CSSUpdate();
			_progress.Refresh();
		}

		private int getDependencyCount() {
			var software = _product as OzProductSoftware;
			if (software == null) {
				return _product.ProductHeader.Dependencies.Length;
			}

			return software.DependencyCountOnPlatform;
		}

		/// <summary>
		/// Tabs are added in a fixed order of Description, Change log and How to buy; the tab
		/// control gets relative positioning and a top margin.
		/// </summary>
		private void createTabPages() {
			OzGPC_TabControl tabControl = new OzGPC_TabControl(TabPosition.Top, OzGPC_TabControl.TabControlStyle.Fullpage);
			tabControl.ShowOnSmallScreenOnly = false;
			tabControl.AddClass("ProductInstallPageTabControl");
			tabControl.CSS.Box.MarginTop = "2%";
			tabControl.CSS.Box.Position = BoxPosition.Relative;
			tabControl.CSSUpdate();
			tabControl.AddTab(createTabPageDescription());
			tabControl.AddTab(createTabPageSystemRequirements());
			tabControl.AddTab(createTabPageHowToBuy());
			this.AddItems(tabControl);
		}

		private OzGPC_TabItem createTabPageDescription() {
			OzGPC_TabItem description = new OzGPC_TabItem("Description", this.CreateDescriptionPage());
			description.AddClass("tabPage");
			return description;
		}

		private OzGPC_TabItem createTabPageSystemRequirements() {
			OzGPC_TabItem systemRequirements = new OzGPC_TabItem("Change log", this.createChangeLogPage());
			systemRequirements.AddClass("tabPage");
			return systemRequirements;
		}

		private OzGPC_TabItem createTabPageHowToBuy() {
			OzGPC_TabItem howToBuy = new OzGPC_TabItem("How to buy", this.createHowToBuyPage());
			howToBuy.AddClass("tabPage");
			return howToBuy;
		}

		/// <summary>
		/// Wraps the change log section in a descriptionList; the section passed in is null when no
		/// change log URL is set.
		/// </summary>
		private OzGPC createChangeLogPage() {
			OzGPC_List ProformaSmsListControl = new OzGPC_List();
			ProformaSmsListControl.AddClass("descriptionList");
			ProformaSmsListControl.AddItems(createChangeLogDetails());
			return ProformaSmsListControl;
		}

		/// <summary>
		/// Returns null instead of an array when ChangeLogURL is null or empty. Otherwise the
		/// heading is returned, and the frame gets the stored HTML for this product ID only when
		/// OzChangeLogUrlManager finds an item; with no item it stays an empty styled frame.
		/// </summary>
		private OzGPC[] createChangeLogDetails() {
			if (string.IsNullOrEmpty(_product.ProductHeader.ChangeLogURL)) {
				return null;
			}

			OzGPC_Label label = new OzGPC_Label("Change log", true);
			label.AddClass("detailsHeader");
			OzGPC_Container container = new OzGPC_Container();
			var item = OzChangeLogUrlManager.Instance.FindItem(this._product.ID);
			if (item != null) {
				container.Content = new OzGPC_HtmlRaw(item.Content);
			}

			container.AddClass("detailsFrame");
			return new OzGPC[] {
				label,
				container
			};
		}

		/// <summary>
		/// Sections are appended in order: platforms, description, screenshots, details. The
		/// platform section never returns null; the other three may.
		/// </summary>
		private OzGPC CreateDescriptionPage() {
			OzGPC_List listDescriptionPage = new OzGPC_List();
			listDescriptionPage.AddClass("descriptionList");
			listDescriptionPage.AddItems(createPlatformLabelList());
			listDescriptionPage.AddItems(createDescription());
			listDescriptionPage.AddItems(createScreenshots());
			listDescriptionPage.AddItems(createDetails());
			return listDescriptionPage;
		}

		/// <summary>
		/// Only software products get platform entries; any other product yields the Available on
		/// heading with an empty horizontal list.
		/// </summary>
		private OzGPC[] createPlatformLabelList() {
			OzGPC_Label labelAvailoableOn = new OzGPC_Label("Available on", true);
			labelAvailoableOn.AddClass("headers");

			OzGPC_List listPlatforms = new OzGPC_List();
			if (_product is OzProductSoftware) {
				OzProductSoftware? software = _product as OzProductSoftware;
				// A software product with no platforms listed is shown as available on Windows and
				// Linux.
				if (software.Platforms == null || software.Platforms.Length == 0) {
					listPlatforms.Add(createPlatformLabel("Windows", selectPlatformImage("Windows")));
					listPlatforms.Add(createPlatformLabel("Linux", selectPlatformImage("Linux")));
				}
				else {
					// Each listed platform gets a label and an icon, including names with no known
					// icon.
					foreach (string platform in software.Platforms) {
						listPlatforms.Add(createPlatformLabel(platform, selectPlatformImage(platform)));
					}
				}
			}

			listPlatforms.Orientation = OzListItemType.Horizontal;
			listPlatforms.ItemDistance = "5%";
			return new OzGPC[] {
				labelAvailoableOn,
				listPlatforms
			};
		}

		/// <summary>
		/// Maps the three known platform names, matched case-sensitively, to icon files; any other
		/// name, such as windows in lower case, gets an image built with a null source.
		/// </summary>
		private OzGPC_Image selectPlatformImage(string platform) {
			switch (platform) {
				case "Windows":
					return new OzGPC_Image("OzIcon_platform/windows_1.svg");
				case "Linux":
					return new OzGPC_Image("OzIcon_platform/linux.svg");
				case "Android":
					return new OzGPC_Image("OzIcon_platform/android_1.svg");
				default:
					return new OzGPC_Image(null);
			}
		}

		private OzGPC_List createPlatformLabel(string platformName, OzGPC_Image icon) {
			OzGPC_Label label = new OzGPC_Label(platformName);
			label.AddClass("labelPlatforms");
			icon.AddClass("icons");
			OzGPC_List list = new OzGPC_List();
			list.Add(label);
			list.Add(icon);
			list.Orientation = OzListItemType.Horizontal;
			list.ItemDistance = "5%";
			list.AddClass("platformList");
			return list;
		}

		/// <summary>
		/// Returns null when LongDescription is null or empty, so the page then has no Description
		/// heading.
		/// </summary>
		private OzGPC[] createDescription() {
			if (string.IsNullOrEmpty(_product.ProductHeader.LongDescription)) {
				return null;
			}

			OzGPC_Label label = new OzGPC_Label("Description", true);
			label.AddClass("headers");
			OzGPC_Label label2 = new OzGPC_Label(_product.ProductHeader.LongDescription);
			label2.AddClass("text");
			return new OzGPC[] {
				label,
				label2
			};
		}

		/// <summary>
		/// Each base64 picture is cached as a numbered resource starting from 1; for a product with
		/// three pictures the names end in _screenshot_1.png, _screenshot_2.png and
		/// _screenshot_3.png. A null Pictures array returns null, while an empty one still returns
		/// the heading with an empty list.
		/// </summary>
		private OzGPC[] createScreenshots() {
			if (_product.ProductHeader.Pictures == null) {
				return null;
			}

			OzGPC_List list = new OzGPC_List();
			list.Orientation = OzListItemType.Horizontal;
			list.AddClass("screenshotList");
			int screenshotNumber = 1;
			string[] pictures = _product.ProductHeader.Pictures;
			foreach (string base64EncodedBitmap in pictures) {
				string resourceName = _product.ProductHeader.NamePlusVersionAsFileName() + "_screenshot_" + screenshotNumber + ".png";
				// Incremented after the name is built, so the current picture keeps its number and
				// the next one gets the following number.
				screenshotNumber++;
				OzGPC_Image screenshotImage = new OzGPC_Image(OzEmbeddedResourceManager.CacheBase64ImageDataAsResource(resourceName, base64EncodedBitmap));
				screenshotImage.AddClass("screenshots");
				list.Add(screenshotImage);
			}

			OzGPC_Label label = new OzGPC_Label("Screenshots", true);
			label.AddClass("headers");
			return new OzGPC[] {
				label,
				list
			};
		}

		/// <summary>
		/// Same shape as the change log section but looked up in OzDetailedDescriptionUrlManager,
		/// and the frame also gets the invisible class.
		/// </summary>
		private OzGPC[] createDetails() {
			if (string.IsNullOrEmpty(_product.ProductHeader.DetailedDescriptionURL)) {
				return null;
			}

			OzGPC_Label label = new OzGPC_Label("Details", true);
			label.AddClass("detailsHeader");
			OzGPC_Container container = new OzGPC_Container();
			var item = OzDetailedDescriptionUrlManager.Instance.FindItem(_product.ID);
			if (item != null) {
				container.Content = new OzGPC_HtmlRaw(item.Content);
			}

			container.AddClass("detailsFrame");
			container.AddClass("invisible");
			return new OzGPC[] {
				label,
				container
			};
		}

		private OzGPC createHowToBuyPage() {
			OzGPC_List ProformaSmsListControl = new OzGPC_List();
			ProformaSmsListControl.AddClass("descriptionList");
			ProformaSmsListControl.AddItems(createHowToBuyDetails());
			return ProformaSmsListControl;
		}

		/// <summary>
		/// Same pattern with HowToBuyURL and OzHowToBuyUrlManager, returning null when the URL is
		/// null or empty.
		/// </summary>
		private OzGPC[] createHowToBuyDetails() {
			if (string.IsNullOrEmpty(_product.ProductHeader.HowToBuyURL)) {
				return null;
			}

			OzGPC_Label label = new OzGPC_Label("How to buy", true);
			label.AddClass("detailsHeader");
			OzGPC_Container container = new OzGPC_Container();
			var item = OzHowToBuyUrlManager.Instance.FindItem(_product.ID);
			if (item != null) {
				container.Content = new OzGPC_HtmlRaw(item.Content);
			}

			container.AddClass("detailsFrame");
			return new OzGPC[] {
				label,
				container
			};
		}

		/// <summary>
		/// The unlocked check skips the lock on an already disposed page; the check inside the lock
		/// covers a caller that waited while another one disposed it. Child controls are disposed
		/// and their fields cleared before base.Dispose runs.
		/// </summary>
		public override void Dispose() {
			if (IsDisposed) {
				return;
			}

			lock (SYNC) {
				if (IsDisposed) {
					return;
				}

				if (_progress != null) {
					_progress.Dispose();
					_progress = null;
				}

				if(_buttonInstallAndOpen != null) {
					_buttonInstallAndOpen.Dispose();
					_buttonInstallAndOpen = null;
				}
				base.Dispose();
			}
		}
	}
}
