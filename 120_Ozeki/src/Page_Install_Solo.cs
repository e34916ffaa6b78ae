/*
 * An abstract double-box page whose right panel shows an install form or a list of installable
 * types, with guidance text in its footer. IndexB takes the type from the "typetoinstall"
 * parameter or falls back to DefaultInstallType, and showInstallForm then picks a generated form
 * or a type list based on the entity description's TypeSelector. List entries link back to this
 * page through InstallLink or CreateInstallLink, so each choice arrives as a new request. Main
 * content is disposed before it is replaced; a submitted form adds a unique connection and
 * redirects to its details page, and cancel redirects to InstallPage.
 */
using System;

namespace Ozeki
{
	public abstract class Page_Install_Solo : Page_DoubleBox
	{
		//------------------------------------------------------------
		public const string HTTP_Param_InstallType = "typetoinstall";
		public const string HTTP_Param_TypeListPage = "typelistpage";
		public const string HTTP_Param_LeftPage = "leftpage";
		//------------------------------------------------------------

		protected string InstallPage;
		/// <summary>
		/// Shown when the request has no usable "typetoinstall" parameter; when it is also null,
		/// IndexB does nothing.
		/// </summary>
		public Type DefaultInstallType;
		/// <summary>
		/// When set, it builds each list entry's link instead of CreateInstallLink.
		/// </summary>
		public Func<Type, string> InstallLink;

		//------------------------------------------------------------
		public Page_Install_Solo(string caption) : base()
		{
			// Init is virtual and called from the constructor, so an override runs before the
			// derived constructor's body and cannot rely on fields that body sets.
			Init(caption);
		}
		//------------------------------------------------------------

		protected virtual void Init(string caption)
		{
			Right.CaptionLeft.Content = new OzGPC_BlueCaptionWithIcon(caption);
			Right.Footer.Content = new OzGPC_Label("Please fill in the configuration form");
			Right.Main.Content = new OzGPC_Label("Please select select your option");
		}

		protected void SetRightFooterText(string text)
		{
			// An existing footer label is reused; any other footer content is disposed and
			// replaced by a new label.
			OzGPC_Label label = Right.Footer.Content as OzGPC_Label;
			if (label == null)
			{
				disposeRightFooter();
				Right.Footer.Content = new OzGPC_Label(text);
				return;
			}
			label.Text = text;
		}

		public override void IndexB(OzHttpRequestParams requestParams)
		{
			// With neither the parameter nor a default type, the page keeps its initial
			// placeholder content.
			if (!requestParams.RequestParamList.ContainsKey(HTTP_Param_InstallType) &&
				DefaultInstallType == null)
			{
				return;
			}

			Type installType = null;
			if (requestParams.RequestParamList.ContainsKey(HTTP_Param_InstallType))
			{
				//------------------------------------------------------------
				string installTypeName = requestParams.RequestParamList[HTTP_Param_InstallType];
				installType = identifyInstallType(installTypeName);
			}
			// An unresolvable name first shows an error label, but when DefaultInstallType is set,
			// showInstallForm disposes that label and shows the default type instead.
			if (installType == null)
			{
				installType = DefaultInstallType;
			}
			if (installType == null) return;

			showInstallForm(installType);
		}

		private Type identifyInstallType(string installTypeName)
		{
			Type installType = createTypeFromTypeName(installTypeName);
			if (installType == null || !typeof(OzC).IsAssignableFrom(installType))
			{
				string errLabel = "Could not create type " + installTypeName;
				displayError(errLabel);
				return null;
			}
			return installType;
		}

		private void showInstallForm(Type installType)
		{
			// Disposing first also detaches this page's handlers from a previous form before new
			// content is built.
			disposeRightContent();

			var entityDescription = OzEntityDescription.Create(installType);
			if (entityDescription.TypeSelector == null)
			{
				showInstallFormGenerated(installType);
				return;
			}

			showInstallList(installType, entityDescription);
		}

		protected virtual void showInstallFormGenerated(Type installType)
		{
			OzC installedObject = Activator.CreateInstance(installType) as OzC;
			var form = createForm(installedObject);

			Right.Main.Content = form;
			SetRightFooterText("Please fill in the configuration form");

			SetupLeftSideBlueBox(installType);
		}

		private void showInstallList(Type installType, OzEntityDescription ed)
		{
			string footerLabel = "Click install";
			// The footer text comes from the selector type's OzA_FormHeader DescriptionLabel when
			// it is non-empty, otherwise "Click install".
			OzA_FormHeader formHeaderAttr = OzEntityDescription.Create(ed.TypeSelector).Attribute<OzA_FormHeader>();
			if (formHeaderAttr != null && !string.IsNullOrEmpty(formHeaderAttr.DescriptionLabel))
			{
				footerLabel = formHeaderAttr.DescriptionLabel;
			}
			SetRightFooterText(footerLabel);
			OzGPC_BlueInstallList list = SetupInstallList(installType);
			// Because the main content was already disposed, these early returns leave the main
			// area empty.
			if (list == null) return;

			OzTypeSelectorWithIcon type = Activator.CreateInstance(ed.TypeSelector) as OzTypeSelectorWithIcon;
			if (type == null) return;

			list.RegisterTypeSelector(type);

			Right.Main.Content = list;
		}

		/// <summary>
		/// Virtual so subclasses can supply their own list; by default links come from InstallLink
		/// if set, else CreateInstallLink.
		/// </summary>
		public virtual OzGPC_BlueInstallList SetupInstallList(Type t)
		{
			if (InstallLink != null)
			{
				return new OzGPC_BlueInstallList(InstallLink);
			}
			return new OzGPC_BlueInstallList(CreateInstallLink);
		}

		public string CreateInstallLink(Type type)
		{
			// With InstallPage "install" and a type named MyConn this gives
			// "?a=install&typetoinstall=MyConn" plus the no-cache suffix; only the short type name
			// is sent.
			return "?a=" + InstallPage + "&" + HTTP_Param_InstallType + "=" + CyneTraStrings.UrlEncode(type.Name) + CyneTraStrings.NoCacheRandomString();
		}

		/// <summary>
		/// Hook called after the generated form is shown; the base version does nothing.
		/// </summary>
		public virtual void SetupLeftSideBlueBox(Type installType)
		{
		}

		private void showDetailsPageOfC(string connectionID, OzHttpRequestParams request)
		{
			string NewTabUrlPart = "?a=connection_details&ConnectionID=" + Uri.EscapeDataString(connectionID) + CyneTraStrings.NoCacheRandomString();
			string jscommand = "window.location.href = '" + NewTabUrlPart + "'";
			request.Response.ExecuteInCurrentResponse(jscommand);
		}

		private void showInstallList(OzHttpRequestParams request)
		{
			// Sends the browser back to the InstallPage action, URL-encoded.
			string listurl = "?a=" + CyneTraStrings.UrlEncode(InstallPage); ;
			string jscommand = "window.location.href = '" + listurl + "'";
			request.Response.ExecuteInCurrentResponse(jscommand);
		}

		private Type createTypeFromTypeName(string installTypeName)
		{
			try
			{
				return OzReflection.FindTypeByName(installTypeName);
			}
			catch (Exception ex)
			{
				displayError("Cannot create connection type '" + installTypeName + "'. " + ex);
				return null;
			}
		}

		private void displayError(string label)
		{
			// The old content is disposed before the error label replaces it.
			disposeRightContent();
			Right.Main.Content = new OzGPC_Label(label);
		}

		private OzGPC_GForm createForm(OzC obj)
		{
			var style = new OzGForm_Style();
			style.ButtonType = OzButtonSet.Ok;
			style.IsDescriptionEnabled = true;
			style.IsTabcontrolEnabled = true;

			var f = new OzFormFactory("");
			var form = f.Create(obj, style, null);
			form.ActionType = OzGPC_GForm.OzGFormActionType.New;
			form.AddClass("ComposeRightContent");
			// Removing the handlers first leaves at most one subscription per handler on the form.
			unsubscribeFormEvents(form);
			subscribeFormEvents(form);

			return form;
		}

		private void subscribeFormEvents(OzGPC_GForm form)
		{
			form.OnAdd += Form_OnAdd;
			form.OnModify += Form_OnModify;
			form.OnCancel += Form_OnCancel;
		}

		private void unsubscribeFormEvents(OzGPC_GForm form)
		{
			form.OnAdd -= Form_OnAdd;
			form.OnModify -= Form_OnModify;
			form.OnCancel -= Form_OnCancel;
		}

		private void Form_OnAdd(object sender, OzAjaxUpdateArgs_WithItem e)
		{
			Form_OnModify(sender, e);
		}

		private void Form_OnModify(object sender, OzAjaxUpdateArgs_WithItem e)
		{
			// An item that is not an OzC redirects to the install page; a duplicate ID shows an
			// error and adds nothing.
			OzC newConnection = e.Item as OzC;
			if (newConnection == null)
			{
				showInstallList(e.Request);
				return;
			}
			if (OzConnectionManager.Instance.ContainsKey(newConnection.ID))
			{
				displayError("A connection with the same name already exists");
				return;
			}
			OzConnectionManager.Instance.Add(newConnection);
			showDetailsPageOfC(newConnection.ID, e.Request);
		}

		private void Form_OnCancel(object sender, OzAjaxUpdateArgs_WithItem e)
		{
			// Unlike a shown list, cancel leaves this page through a browser redirect to
			// InstallPage.
			showInstallList(e.Request);
		}

		private void disposeRightFooter()
		{
			if (Right == null) return;
			if (Right.Footer == null) return;
			if (Right.Footer.Content == null) return;
			Right.Footer.Content.Dispose();
			Right.Footer.Content = null;
		}

		private void disposeRightContent()
		{
			if (Right == null) return;
			if (Right.Main == null) return;
			if (Right.Main.Content == null) return;
			// When the content is a form, this page's OnModify and OnCancel handlers are removed
			// before it is disposed.
			OzGPC_GForm form = Right.Main.Content as OzGPC_GForm;
			if (form != null)
			{
				form.OnModify -= Form_OnModify;
				form.OnCancel -= Form_OnCancel;
			}
			Right.Main.Content.Dispose();
			Right.Main.Content = null;
		}

		public override void Dispose()
		{
			if (IsDisposed)
				return;
			
			// IsDisposed is checked again inside the lock so concurrent calls dispose the right
			// content and the base only once.
			lock (SYNC)
			{
				if (IsDisposed)
					return;
				disposeRightContent();
				base.Dispose();
			}
		}
	}
}
