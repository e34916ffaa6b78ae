/*
 * Web form control for choosing the members of a connection group. It combines a connection combo
 * with a cog icon that opens one checkbox per connection type name, used to filter the combo. On
 * first load, the unchecked types come from static hide and show type lists. After that they come
 * from a per-session list that OnClientActionReceived saves and IndexB restores. GetOnload emits
 * JavaScript that re-adds the current members and applies the unchecked types. TryParse rebuilds
 * the member list from posted fields named "<Name>_<connectionId>". Init must run before IndexB
 * and GetOnload, because it creates the containers they fill.
 */
namespace Ozeki
{
	using global::System;
	using global::System.Collections.Generic;
	using global::System.Linq;
	using global::System.Text;

	public class OzGPC_ConnectionSelector : OzGPC_ItemSelectorCombo<OzC>
	{
		private OzGPC_List _checkList;
		private List<OzGPC> _checkItems;
		/// <summary>
		/// Nice type names whose checkbox is unchecked. Null means no list has been loaded yet, and
		/// FillCheckList then applies the defaults.
		/// </summary>
		private List<string> _uncheckNameList;
		/// <summary>
		/// Static, so it is filled once and shared by every instance, like _defaultShow.
		/// </summary>
		private static List<Type> _defaultHide;
		private static List<Type> _defaultShow;
		private OzGPC_ContainerObject _checkContainer;
		/// <summary>
		/// Persistent session key under which the unchecked names are stored, joined by ";;;".
		/// </summary>
		private static readonly string CONNECTIONCOMBOFILTERED = "ConnectionComboSessionFiltered";

		protected override List<OzHtmlHead> HeadElements()
		{
			// Adds one script and three stylesheets to the base head elements.
			List<OzHtmlHead> list = base.HeadElements();
			list.Add(new OzHtmlHead_Script("ConnectionGroupSelector.js"));
			list.Add(new OzHtmlHead_CSS("GridFilterMultiCheckbox.css"));
			list.Add(new OzHtmlHead_CSS("ConnectionGroupSelector.css"));
			list.Add(new OzHtmlHead_CSS("ConnectionComboFiltered.css"));
			return list;
		}

		private void LoadExcludes()
		{
			// Built only once. Connections hidden after that are not added.
			if (_defaultHide != null)
			{
				return;
			}
			_defaultHide = new List<Type>();
			Type[] defaultHide = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzApp), false);
			_defaultHide.AddRange(defaultHide);
			// Adds the runtime type of every connection hidden at this moment, skipping types
			// already listed, after all OzApp-derived types.
			IEnumerable<Type> queryControls = from x in OzConnectionManager.Instance.Select().Where((OzC x) => x.GetVisiblity() == OzVisibility.Hidden).Query()
				select x.GetType();
			foreach (Type actControl in queryControls)
			{
				if (!_defaultHide.Contains(actControl))
				{
					_defaultHide.Add(actControl);
				}
			}
		}

		private void LoadIncludes()
		{
			if (_defaultShow != null)
			{
				return;
			}
			// Types listed here override the hide list in CreateCheckBox.
			_defaultShow = new List<Type>
			{
				typeof(OzUser),
				typeof(OzUserAdmin)
			};
			Type[] defaultShow = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzC_ServiceUser), false);
			_defaultShow.AddRange(defaultShow);
		}

		private void FillCheckList(OzItemManager<OzC> manager)
		{
			// Disposes the previous checkboxes before building new ones, because this method also
			// runs on every change in the connection count.
			CheckItemsDispose();
			_checkItems = new List<OzGPC>();
			List<string> retClassName = manager.Select().Where(Filter).Query().Select((OzC x) => x.EntityDescription.NiceTypeName)
				.Distinct()
				.ToList();
			retClassName.Sort();
			// Checked before the list is created, so defaults apply only when neither the session
			// nor an earlier fill supplied a list.
			bool unCheckFirstLoad = _uncheckNameList == null;
			if (unCheckFirstLoad)
			{
				_uncheckNameList = new List<string>();
			}
			foreach (string item in retClassName)
			{
				OzGPC list = CreateLabeledCheckBox(item, unCheckFirstLoad);
				_checkItems.Add(list);
			}
			_checkContainer.Content = _checkItems;
		}

		private OzGPC CreateLabeledCheckBox(string item, bool isnulllist)
		{
			OzGPC_CheckBox checkBox = CreateCheckBox(item, isnulllist);
			OzGPC_Label label = new OzGPC_Label(checkBox.Name);
			OzGPC_List list = new OzGPC_List
			{
				Orientation = OzListItemType.Horizontal,
				ItemDistance = "3px"
			};
			list.AddItems(new OzGPC[2] { checkBox, label });
			// Appends to any existing onchange script a call that passes this control's, the
			// checkbox's, the label's and the combo's element IDs.
			checkBox.JS.Script.OnChange.Function.Custom = checkBox.JS.Script.OnChange.Function.Custom + " ConnectionGroupTypeCheck('" + base.ID + "', '" + checkBox.ID + "', '" + label.ID + "', '" + Combo.ID + "');";
			return list;
		}

		private OzGPC_CheckBox CreateCheckBox(string item, bool isnulllist)
		{
			if (!isnulllist)
			{
				// After the first load, a checkbox is ticked unless its name is in the unchecked
				// list.
				return new OzGPC_CheckBox(item, !_uncheckNameList.Contains(item));
			}
			bool enabled = true;
			// Types are compared by nice type name. A name matching a hidden type starts unchecked
			// and is recorded, unless it also matches a shown type.
			if (_defaultHide.FirstOrDefault((Type x) => OzA_NiceTypeName.Get(x).Name == item) != null)
			{
				enabled = false;
			}
			if (_defaultShow.FirstOrDefault((Type x) => OzA_NiceTypeName.Get(x).Name == item) != null)
			{
				enabled = true;
			}
			if (!enabled)
			{
				_uncheckNameList.Add(item);
			}
			return new OzGPC_CheckBox(item, enabled);
		}

		protected override void Init(OzItemManager<OzC> manager)
		{
			// The base Init sets Manager. The static lists must be loaded before the checkbox list
			// is built.
			base.Init(manager);
			Manager.OnItemCountChanged += Manager_OnItemCountChanged;
			LoadExcludes();
			LoadIncludes();
			InitCheckBoxList();
		}

		private void Manager_OnItemCountChanged(object sender, EventArgs e)
		{
			// Rebuilds the type checkboxes when connections are added or removed, then redraws the
			// control.
			FillCheckList(Manager);
			Refresh();
		}

		private void InitCheckBoxList()
		{
			// Replaces the Add button's click handler with one that adds the selected combo entry
			// to the members list.
			Adder.JS.Script.OnClick.Function = new OzJSFunction("AddConnectionGroupButtonClick('" + Combo.ID + "', '" + ItemsList.ID + "');");
			_checkList = new OzGPC_List
			{
				ItemDistance = "0"
			};
			_checkList.AddClass("ComboFilterList");
			_checkContainer = new OzGPC_ContainerObject();
			Class = Class + " MultiCheckboxContainer";
			_checkContainer.CSS.Box.Display = BoxDisplay.Inline_Block;
			_checkContainer.CSS.Box.Width = "max-content";
			_checkContainer.CSS.Box.Padding = "0 30px 0 0";
			_checkContainer.CSS.Box.MaxHeight = "160px";
			_checkContainer.CSSUpdate();
			OzGPC_Image image = new OzGPC_Image("OzGPC_SmartWelcome_Cog.svg");
			image.AddClass("ComboFilterIcon");
			// The cog icon toggles the checkbox container.
			image.JS.Script.InitScript(OzScriptType.OnClick, "ConnectionGroupMultiCheckBox('" + _checkContainer.ID + "');");
			_checkList.AddItems(image, _checkContainer);
			base.Model.Filter = _checkList;
			base.Class = base.Class + " ConnectionComboFiltered";
			// A placeholder option carrying a hiding class, added after the real connections.
			OzGPC_Option option = new OzGPC_Option("- No connection found -", "nulloption", isSelected: false);
			option.Class = option.Class + " ConnectionGroupNullOptionDspNone";
			Combo.AddOption(option);
		}

		protected override string GetOnload()
		{
			string addJSFunc = "AddConnectionGroupFromCombo('{0}', '{1}', '{2}'); ";
			string uncheckJSFunc = "ConnectionGroupTypeFirstUnCheck('{0}','{1}'); ";
			StringBuilder stringBuilder = new StringBuilder();
			// Member IDs are inserted unescaped, while type names are escaped. _uncheckNameList
			// must already be set, which FillCheckList guarantees.
			foreach (OzC item in base.Value)
			{
				stringBuilder.AppendFormat(addJSFunc, item.ID, Combo.ID, ItemsList.ID);
			}
			string comboId = Combo.ID;
			foreach (string uncheckName in _uncheckNameList)
			{
				stringBuilder.AppendFormat(uncheckJSFunc, EscapeJsString(uncheckName), comboId);
			}
			stringBuilder.Append("InitConnectionGroupMultiCheckBoxOut('" + _checkList.ID + "', '" + _checkContainer.ID + "'); ");
			stringBuilder.Append("OnLoadSetConnectionGroupComboValue('" + comboId + "'); ");
			return stringBuilder.ToString();
		}

		private static string EscapeJsString(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}
			StringBuilder sb = new StringBuilder(value.Length);
			foreach (char c in value)
			{
				if (c < ' ' || c == '\\' || c == '\'' || c == '"' || c == '<' || c == '>' || c == '&' || c == '/' || c == '\u2028' || c == '\u2029')
				{
					sb.Append("\\u").Append(((int)c).ToString("x4"));
				}
				else
				{
					sb.Append(c);
				}
			}
			return sb.ToString();
		}

		public override bool TryParse(OzHttpRequestParams request, object sender, Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection, out object to, List<OzInvalidValue> invalidValues)
		{
			// Starts a new list, so members that were not posted are removed.
			base.Value = new OzGroupConnectionList();
			foreach (KeyValuePair<string, string> item in from)
			{
				if (!(item.Key == Combo.Name))
				{
					// Every posted field except the combo is treated as a member, so "Members_abc"
					// under the name "Members" looks up "abc". IDs the manager does not know are
					// skipped, and the method always reports success.
					string connectionId = item.Key.Replace(base.Name + "_", string.Empty);
					OzC retConnection = Combo.Manager[connectionId];
					if (retConnection != null)
					{
						base.Value.Add(retConnection);
					}
				}
			}
			to = base.Value;
			return true;
		}

		public override void OnClientActionReceived(OzHttpRequestParams request)
		{
			Dictionary<string, string> requets = request.RequestParamList;
			if (requets.ContainsKey("ConnFilterChecked") && requets.ContainsKey("ConnFilterName"))
			{
				string connFilterName = requets["ConnFilterName"];
				string connFilterChecked = requets["ConnFilterChecked"];
				// "true" rechecks a type and "false" unchecks it. Any other value leaves the list
				// as it is but still saves it.
				switch (connFilterChecked)
				{
				case "true":
					_uncheckNameList.Remove(connFilterName);
					break;
				case "false":
					_uncheckNameList.Add(connFilterName);
					break;
				}
				OzHttpSession httpSession = request.Session;
				string uncheckStr = string.Join(";;;", _uncheckNameList);
				httpSession.AddOrUpdatePersistentSessionData(CONNECTIONCOMBOFILTERED, uncheckStr);
			}
			else
			{
				base.OnClientActionReceived(request);
			}
		}

		public override void IndexB(OzHttpRequestParams requestParams)
		{
			if (requestParams.Session.TryGetPersistentSessionData(CONNECTIONCOMBOFILTERED, out var uncheckStr))
			{
				// RemoveEmptyEntries makes an empty saved string an empty list rather than one
				// blank name. A non-null list then stops FillCheckList from applying defaults.
				List<string> uncheckList = (from x in uncheckStr.Split(new string[1] { ";;;" }, StringSplitOptions.RemoveEmptyEntries)
					select x).ToList();
				if (_uncheckNameList == null)
				{
					_uncheckNameList = uncheckList;
				}
				else if (!uncheckList.SequenceEqual(_uncheckNameList))
				{
					_uncheckNameList = uncheckList;
				}
			}
			FillCheckList(Manager);
			// The browser's Add (WebGui.js) names a member's hidden field after the combo:
			// "<Name>_<connectionId>".
			Combo.Name = base.Name + "_";
			// Runs after Combo.Name is set, so the combo is rendered under the "<Name>_" name that
			// TryParse skips.
			base.IndexB(requestParams);
		}

		private void CheckItemsDispose()
		{
			if (_checkItems == null)
			{
				return;
			}
			foreach (OzGPC item in _checkItems)
			{
				item?.Dispose();
			}
			_checkItems.Clear();
			// Setting the field to null makes a repeated call do nothing.
			_checkItems = null;
		}

		public override void Dispose()
		{
			if (base.IsDisposed)
			{
				return;
			}
			lock (SYNC)
			{
				if (Manager != null)
				{
					// Unsubscribing stops the manager's event from rebuilding checkboxes on a
					// disposed control.
					Manager.OnItemCountChanged -= Manager_OnItemCountChanged;
				}
				CheckItemsDispose();
				if (_checkList != null)
				{
					_checkList.Dispose();
					_checkList = null;
				}
				if (_checkContainer != null)
				{
					_checkContainer.Dispose();
					_checkContainer = null;
				}
				base.Dispose();
			}
		}
	}
}
