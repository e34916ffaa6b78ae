/*
 * Renders one install option for a type as a horizontal row: an icon on the left, then a column
 * with a title and an "Install" link, followed by a description label. The icon path, title and
 * description are read from the OzA_Icon, OzA_NiceTypeName and OzA_Description attributes on the
 * type's entity description. The constructor must build the icon and the right-hand list before
 * createClickHandler, because that method wires clicks on the _iconImage and _installLabel those
 * steps create. Clicking either one raises OnTypeSelected with the request and the type given at
 * construction; Dispose removes those click handlers before disposing the base.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
	public class OzGPC_InstallSoloItem : OzGPC_List
	{
		//------------------------------------------------------------
		const string CLASS_INSTALLITEM = "blueInstallItem";
		const string CLASS_ICON = "iconImage";
		//------------------------------------------------------------

		private Type _t;
		private OzEntityDescription entityDesc;
		private OzGPC_Image _iconImage;
		private OzGPC_Label _installLabel;

		protected override List<OzHtmlHead> HeadElements()
		{
			var ret = base.HeadElements();
			ret.Add(new OzHtmlHead_CSS("BlueInstallItem.css"));
			return ret;
		}

		public OzGPC_InstallSoloItem(Type type)
		{
			_t = type;
			entityDesc = OzEntityDescription.Create(_t);
			setup();
			Add(createIcon());
			Add(createRightList());
			createClickHandler();
		}

		private void setup()
		{
			Orientation = OzListItemType.Horizontal;
			CSS.Box.Width = "100%";
			CSS.Box.MarginLeft = "0px";
			AddClass(CLASS_INSTALLITEM);
			CSSUpdate();
		}

		private OzGPC createIcon()
		{
			// The icon path is the Name stored in the type's OzA_Icon attribute.
			string iconPath = entityDesc.Attribute<OzA_Icon>().Name;

			_iconImage = new OzGPC_Image(iconPath);
			_iconImage.AddClass(CLASS_ICON);
			return _iconImage;
		}

		private OzGPC createTitleLabel()
		{
			var ret = new OzGPC_Label(entityDesc.Attribute<OzA_NiceTypeName>().Name);
			ret.CSS.Text.FontSize = "13px";
			ret.CSS.Text.FontWeight = OzFontWeight.x500;
			ret.CSS.Box.Margin = "auto 5px auto auto";
			ret.CSSUpdate();
			return ret;
		}

		private int getOrder()
		{
			OzA_Description desc = entityDesc.Attribute<OzA_Description>();
			if (desc == null) return 0;
			return desc.Order;
		}

		private OzGPC createDescriptionLabel()
		{
			OzA_Description desc = entityDesc.Attribute<OzA_Description>();
			// Types without an OzA_Description attribute show this fallback text.
			string descriptionstring = "Description not provided.";
			if (desc != null)
			{
				descriptionstring = desc.Description;
			}

			var descriptionLabel = new OzGPC_Label(descriptionstring, OzGPC_Label.ContentMode.Text)
			{
			};
			descriptionLabel.CSS.Box.MarginTop = "0";
			descriptionLabel.CSSUpdate();
			return descriptionLabel;
		}

		private OzGPC createInstallLabel()
		{
			_installLabel = new OzGPC_Label("Install", "13px");
			_installLabel.CSS.Text.TextDecoration = TextDecoration.Underline;
			_installLabel.CSS.Color.Color = OzColor.Blue;
			_installLabel.CSSUpdate();
			return _installLabel;
		}

		private OzGPC createRightList()
		{
			OzGPC_List list = new OzGPC_List();
			list.Orientation = OzListItemType.Vertical;
			list.ItemDistance = "5px";
			list.CSS.Box.MarginTop = "0";
			list.CSSUpdate();

			list.Add(createTitleLabel());
			list.Add(createInstallLabel());

			OzGPC_List sublist = new OzGPC_List();
			sublist.CSS.Box.MarginTop = "0";
			sublist.CSSUpdate();
			// The sublist holds the title-and-Install column first, then the description label.
			sublist.AddItems(list, createDescriptionLabel());
			return sublist;
		}

		private void createClickHandler()
		{
			// The click script is initialised on each control before its OnClick handler is
			// attached; both controls share onclickInstall.
			_iconImage.JS.InitScript(OzScriptType.OnClick);
			_iconImage.JS.OnClick += onclickInstall;
			_installLabel.JS.InitScript(OzScriptType.OnClick);
			_installLabel.JS.OnClick += onclickInstall;
		}

		public override void Dispose()
		{
			// Null checks let Dispose run even if construction stopped before the click handlers
			// were wired.
			if (_installLabel != null && _installLabel.JS != null)
			{
				_installLabel.JS.OnClick -= onclickInstall;
			}
			if (_iconImage != null && _iconImage.JS != null)
			{
				_iconImage.JS.OnClick -= onclickInstall;
			}
			base.Dispose();
		}

		private void onclickInstall(object sender, OzAjaxUpdateArgs e)
		{
			callOnTypeSelected(e);
		}

		#region events
		//------------------------------------------------------------
		public event EventHandler<OzTypeArgs> OnTypeSelected;
		//------------------------------------------------------------

		private void callOnTypeSelected(OzAjaxUpdateArgs e)
		{
			// The event carries _t, the type fixed at construction, together with the request of
			// the click.
			OnTypeSelected.Raise(this, new OzTypeArgs(e.Request, _t));
		}
		#endregion
	}
}
