/*
 * Shows, inside its own Content, either a generated form for installing an OzC-derived type or a
 * list of selectable types, depending on whether the type's entity description names a
 * TypeSelector. The typed constructor records the default type and shows it; IndexB resolves the
 * "typetoinstall" request parameter into a type and shows that instead. Picking a row in the list
 * calls Show with the chosen type, while Back and Cancel return to the default type without
 * leaving the page. A submitted form adds its object to OzConnectionManager unless that ID is
 * taken, then sends the browser to the connection details page.
 */
using System;

namespace Ozeki
{
	public class OzGPC_InstallSolo : OzGPC_Container
	{
		//------------------------------------------------------------
		public const string HTTP_Param_InstallType = "typetoinstall";
		public const string HTTP_Param_TypeListPage = "typelistpage";
		public const string HTTP_Param_LeftPage = "leftpage";
		//------------------------------------------------------------

		protected string InstallList;

		/// <summary>
		/// _defaultType is the type given to the constructor; Back and Cancel return to it, and no
		/// Back button is built while it is on screen.
		/// </summary>
		private Type _installType;
		private Type _defaultType;
		//------------------------------------------------------------

		//------------------------------------------------------------
		public OzGPC_InstallSolo() : base()
		{
			// This constructor leaves _defaultType null, so only the placeholder label shows until
			// IndexB or Show supplies a type.
			Content = new OzGPC_Label("Please select select your option");
		}

		public OzGPC_InstallSolo(Type installType) : base()
		{
			_installType = installType;
			_defaultType = installType;
			Show(_installType);
		}
		//------------------------------------------------------------

		public override void IndexB(OzHttpRequestParams requestParams)
		{
			// Without the parameter the current content stays as it is.
			if (!requestParams.RequestParamList.ContainsKey(HTTP_Param_InstallType))
			{
				return;
			}
			string installTypeName = requestParams.RequestParamList[HTTP_Param_InstallType];
			Type installType = identifyInstallType(installTypeName);
			// A failed lookup has already put an error label into Content, so returning here
			// leaves that message visible.
			if (installType == null) return;
			
			Show(installType);
		}

		private Type identifyInstallType(string installTypeName)
		{
			Type installType = createTypeFromTypeName(installTypeName);
			// A name that cannot be resolved, or resolves to a type not assignable to OzC, ends as
			// the label "Could not create type <name>".
			if (installType == null || !typeof(OzC).IsAssignableFrom(installType))
			{
				string errLabel = "Could not create type " + installTypeName;
				displayError(errLabel);
				return null;
			}
			return installType;
		}

		public void Show(Type installType)
		{
			var entityDescription = OzEntityDescription.Create(installType);
			// A TypeSelector means the type stands for a group to choose from, so a list is shown;
			// without one the type itself is instantiated into a form.
			if (entityDescription.TypeSelector == null)
			{
				showInstallFormGenerated(installType);
			}
			else
			{
				showInstallList(installType, entityDescription);
			}
			// Content was replaced by one of the branches above; Refresh sends the new content to
			// the client.
			Refresh();
		}

		protected virtual void showInstallFormGenerated(Type installType)
		{
			OzC installedObject = Activator.CreateInstance(installType) as OzC;
			var form = createForm(installedObject);
			
			Content = form;
		}

		private void showInstallList(Type installType, OzEntityDescription ed)
		{
			var _ = OzEntityDescription.Create(ed.TypeSelector);

			OzGPC_List ret = new OzGPC_List();

			OzGPC_BlueInstallList list = SetupInstallList(installType);
			if (list == null) return;

			OzTypeSelectorWithIcon type = Activator.CreateInstance(ed.TypeSelector) as OzTypeSelectorWithIcon;
			// If the selector cannot be created as an OzTypeSelectorWithIcon, Content keeps its
			// previous value.
			if (type == null) return;

			list.RegisterTypeSelector(type);

			ret.Add(list);
			// The Back button is only built when the shown type differs from the default type.
			ret.Add(createBackButton(installType));
			Content = ret;
		}

		private void showDetailsPageOfC(string connectionID, OzHttpRequestParams request)
		{
			// connectionID is escaped before it goes into the URL and the script string.
			string NewTabUrlPart = "?a=connection_details&ConnectionID=" + Uri.EscapeDataString(connectionID) + CyneTraStrings.NoCacheRandomString();
			// The script navigates the current window to the details page instead of opening a new
			// tab.
			string jscommand = "window.location.href = '" + NewTabUrlPart + "'";
			request.Response.ExecuteInCurrentResponse(jscommand);
		}

		private void showInstallList(OzHttpRequestParams request)
		{
			// Sends the browser to the action named by InstallList, URL-encoded.
			string listurl = "?a=" + CyneTraStrings.UrlEncode(InstallList); ;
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
				// The exception text goes into the label, but identifyInstallType then replaces it
				// with its shorter "Could not create type" message.
				displayError("Cannot create connection type '" + installTypeName + "'. " + ex);
				return null;
			}
		}

		private void displayError(string label)
		{
			Content = new OzGPC_Label(label);
		}

		private OzGPC createBackButton(Type installType)
		{
			// On the default type there is nowhere to go back to, so null is returned.
			if (installType == _defaultType) return null;
			const string BUTTON_BACK_LABEL = "Back";
			OzGPC_Button back = new OzGPC_Button(BUTTON_BACK_LABEL);
			back.Class = "OzBlueControlButton OzControlButton";
			back.JS.OnClick += onClickBack;
			return back;
		}

		void onClickBack(object sender, OzAjaxUpdateArgs e)
		{
			Show(_defaultType);
		}

		private OzGPC_GForm createForm(OzC obj)
		{
			var style = new OzGForm_Style();
			style.ButtonType = OzButtonSet.Ok;
			style.IsDescriptionEnabled = true;
			style.IsTabcontrolEnabled = true;

			// The generated form also gets a back button tied to _defaultType through
			// CreateBackButton.
			var f = new OzFormFactory("");
			var form = f.Create(obj, style, null);
			form.ActionType = OzGPC_GForm.OzGFormActionType.New;
			form.CreateBackButton(_defaultType);
			form.AddClass("ComposeRightContent");
			// Removing the handlers before adding them leaves at most one subscription per handler
			// on the form.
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
			// Adding is handled exactly like modifying.
			Form_OnModify(sender, e);
		}

		private void Form_OnModify(object sender, OzAjaxUpdateArgs_WithItem e)
		{
			// An item that is not an OzC sends the browser to the install list page instead.
			OzC newConnection = e.Item as OzC;
			if (newConnection == null)
			{
				showInstallList(e.Request);
				return;
			}
			// IDs must be unique in the connection manager; a duplicate shows an error and nothing
			// is added.
			if (OzConnectionManager.Instance.ContainsKey(newConnection.ID))
			{
				displayError("A connection with the same name already exists");
				return;
			}
			OzConnectionManager.Instance.Add(newConnection);
			// Navigation happens only after the connection is registered, so the details page can
			// find it by ID.
			showDetailsPageOfC(newConnection.ID, e.Request);
		}

		private void Form_OnCancel(object sender, OzAjaxUpdateArgs_WithItem e)
		{
			// Cancel stays on this page and shows the default type again.
			Show(_defaultType);
		}

		/// <summary>
		/// The returned list is never null; its OnTypeSelected event is wired to Show, so picking a
		/// row swaps this container's content in place.
		/// </summary>
		public OzGPC_BlueInstallList SetupInstallList(Type t)
		{
			OzGPC_InstallSoloList ret = new OzGPC_InstallSoloList();
			ret.OnTypeSelected += list_OnTypeSelected;
			return ret;
		}

		private void list_OnTypeSelected(object sender, OzTypeArgs e)
		{
			Show(e.T);
		}
	}
}
