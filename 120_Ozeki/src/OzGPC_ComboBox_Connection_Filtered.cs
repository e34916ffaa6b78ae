/*
 * Pairs a drop-down of connections with a cog icon that toggles a panel of checkboxes, one per
 * connection type name, and lists in the drop-down only connections whose type name is checked.
 * Unchecking or checking a box refills the drop-down at once. The checked names are stored as
 * persistent session data under one key, but only after IndexB has taken the session from the
 * request. IndexB then loads the saved checks and fills the drop-down. The constructor runs
 * LoadExcludes and LoadIncludes before Init because the checkbox defaults read both type lists. A
 * handler on the connection manager's item count rebuilds the checkboxes, and Dispose detaches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Ozeki {
	/// <summary>
	/// a connection combobox with filtering by connection type
	/// some connection types are unchecked by default, because they are not wanted to be seen in general.
	/// the checkboxes are meant for the user so he can filter out things in combobox that doenst interact him at the moment
	/// these settings are saved in the given session
	/// </summary>
	public class OzGPC_ComboBox_Connection_Filtered
		: OzGPC_List, IInput<OzC>, IInput, IName, IValue<OzC> {
		#region - - - - - - Fields - - - - - -
		/// <summary>
		/// Key of the saved checkbox state in the session, also used as the CSS class of the inner
		/// combo box.
		/// </summary>
		private const string CONNECTION_COMBO_FILTERED = "ConnectionComboFiltered";

		/// <summary>
		/// Types whose checkbox starts unchecked; built once by LoadExcludes.
		/// </summary>
		private List<Type> _defaultHide;
		/// <summary>
		/// Types whose checkbox starts checked; in createCheckBox this list wins over _defaultHide.
		/// </summary>
		private List<Type> _defaultShow;
		/// <summary>
		/// Labelled checkbox rows; the same list is handed to the panel container in
		/// InitCheckBoxList and is cleared and refilled by ClearCheckList and FillCheckList.
		/// </summary>
		private List<OzGPC> _checkItems;
		/// <summary>
		/// Checkboxes keyed by connection type nice name; the keys are what gets saved and what
		/// FillComboBox matches against EntityDescription.NiceTypeName.
		/// </summary>
		private Dictionary<string, OzGPC_CheckBox> _checkList;

		protected OzGPC_ComboBox<OzC> _connectionCombo;
		private OzGPC_List _horizontalList;

		private int _zIndex;
		private bool _isFixed;

		/// <summary>
		/// Null until IndexB runs; while it is null, SaveCheckedValues and LoadCheckedValues do
		/// nothing.
		/// </summary>
		private OzHttpSession _session;
		#endregion - - - - - - Fields - - - - - -


		#region - - - - - - Properties - - - - - -
		public string Name {
			get { return _connectionCombo.Name; }
			set { _connectionCombo.Name = value; }
		}

		/// <summary>
		/// Holds only what SetValue stored; a choice posted by the user is read from the inner
		/// combo by TryParse and is not written here.
		/// </summary>
		public OzC Value { get; set; }
		#endregion - - - - - - Properties - - - - - -


		#region - - - - - - Events - - - - - -
		public event EventHandler<OzAjaxUpdateArgs_WithItemT<OzC>> OnInputValueChanged;
		#endregion - - - - - - Events - - - - - -


		#region - - - - - - Header constructor - - - - - -
		/// <summary>
		/// Adds this control's two style sheets and one script to the base list's head entries.
		/// </summary>
		protected override List<OzHtmlHead> HeadElements() {
			List<OzHtmlHead> result = base.HeadElements();
			result.Add(new OzHtmlHead_CSS("ConnectionComboFiltered.css"));
			result.Add(new OzHtmlHead_CSS("GridFilterMultiCheckbox.css"));
			result.Add(new OzHtmlHead_Script("GridFilterMultiCheckbox.js"));
			return result;
		}
		#endregion - - - - - - Header constructor - - - - - -


		#region - - - - - - Constructors - - - - - -
		/// <summary>
		/// Defaults to z-index 1 with the checkbox panel positioned absolute rather than fixed.
		/// </summary>
		public OzGPC_ComboBox_Connection_Filtered() : this(1, false) {
		}

		public OzGPC_ComboBox_Connection_Filtered(int zIndex, bool isFixedPosition) {
			Orientation = OzListItemType.Horizontal;
			ItemDistance = "8px";

			_zIndex = zIndex;
			_isFixed = isFixedPosition;

			_checkItems = new List<OzGPC>();
			_checkList = new Dictionary<string, OzGPC_CheckBox>();

			// Both type lists must exist before Init, because FillCheckList builds checkboxes
			// through createCheckBox, which reads them.
			LoadExcludes();
			LoadIncludes();
			Init();

			// Keeps the checkbox list in step with the set of connections; Dispose removes this
			// handler.
			OzConnectionManager.Instance.OnItemCountChanged += Connection_OnItemCountChanged;

		}


		/// <summary>
		/// Hidden by default: every OzApp subtype plus the type of any connection whose visibility
		/// is Hidden, each added once.
		/// </summary>
		private void LoadExcludes() {
			if (_defaultHide != null) {
				return;
			}
			Type[] hideTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzApp), false);
			_defaultHide = new List<Type>(hideTypes);
			// Adds the type of each connection that currently exists and is Hidden, skipping
			// duplicates. For example, two hidden connections of the same type add that type once.
			var availableDefault = OzConnectionManager.Instance.Select()
				.Where(x => x.GetVisiblity() == OzVisibility.Hidden)
				.Query().Select(x => x.GetType());
			foreach(Type t in availableDefault) {
				if(!_defaultHide.Contains(t)) {
					_defaultHide.Add(t);
				}
			}
		}

		private void LoadIncludes() {
			if (_defaultShow != null) {
				return;
			}
			// Shown by default: every OzC_ServiceUser subtype plus OzUser and OzUserAdmin.
			Type[] showTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzC_ServiceUser), false);
			_defaultShow = new List<Type>(showTypes);
			_defaultShow.Add(typeof(OzUser));
			_defaultShow.Add(typeof(OzUserAdmin));
		}

		/// <summary>
		/// The wrapper list is added first because InitCheckBoxList and InitComboBox add into it,
		/// which puts the filter before the combo. The combo stays empty here until IndexB or a
		/// refill fills it.
		/// </summary>
		private void Init() {
			this.CSS.Box.AlignItems = BoxAlignItems.Center;
			CSSUpdate();

			_horizontalList = new OzGPC_List() {
				Orientation = OzListItemType.Horizontal,
				ItemDistance = "0"
			};
			_horizontalList.Class = "ConnectionComboWrapper";
			_horizontalList.CSSUpdate();
			Add(_horizontalList);

			InitCheckBoxList();
			InitComboBox();

			FillCheckList();
		}
		#endregion - - - - - - Constructors - - - - - -


		#region - - - - - - Connection list management - - - - - -
		private void Connection_OnItemCountChanged(object sender, EventArgs e) {
			// Runs under the same SYNC lock as Dispose, so it cannot rebuild after disposal has
			// begun.
			lock (SYNC) {
				if (IsDisposed) {
					return;
				}
				// Clearing must come first: FillCheckList adds to a Dictionary, and a type name
				// that is already present would make Add throw.
				ClearCheckList();
				FillCheckList();
				FillComboBox();
				SaveCheckedValues();
				Refresh();
			}
		}
		#endregion - - - - - - Connection list management - - - - - -


		#region - - - - - - IInput<OzC> - - - - - -
		/// <summary>
		/// A non-OzC item sets Value to null, and FillComboBox(null) then keeps whatever the combo
		/// had selected.
		/// </summary>
		public void SetValue(object item, OzPropertyTreeItem ex) {
			var connection = item as OzC;
			Value = connection;
			FillComboBox(connection);

		}

		/// <summary>
		/// Ignores the posted values and returns the combo's current Value; it succeeds whenever
		/// the combo exists, which holds until Dispose sets it to null.
		/// </summary>
		public bool TryParse(Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection, out object to, List<OzInvalidValue> invalidValues) {
			if (_connectionCombo != null) {
				to = _connectionCombo.Value;
				return true;
			}
			else {
				to = obj;
				return false;
			}
		}

		public void SetValueOfObject(Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection) {
		}
		#endregion - - - - - - IInput<OzC> - - - - - -


		#region - - - - - - IInput - - - - - -
		/// <summary>
		/// Accepts an OzC or a connection ID string looked up in the connection manager; any other
		/// input leaves Value unchanged before the combo is refilled with Value selected.
		/// </summary>
		public void SetValue(object value) {
			var connection = value as OzC;
			if (connection != null) {
				Value = connection;
			}
			else {
				var connectionID = value as string;
				if (connectionID != null) {
					Value = OzConnectionManager.Instance[connectionID];
				}
			}

			FillComboBox(Value);
		}

		public bool TryParse(OzHttpRequestParams request, object sender, string from, out object to) {
			// The posted value names the chosen connection (the inner combo maps it to its
			// option); one that names no connection of the list gives no connection.
			if (_connectionCombo != null) {
				return _connectionCombo.TryParse(request, sender, from, out to);
			}
			else {
				to = null;
				return false;
			}
		}
		#endregion - - - - - - IInput - - - - - -


		#region - - - - - - GPC overrides - - - - - -
		public override void IndexB(OzHttpRequestParams requestParams) {
			// The session is stored first so LoadCheckedValues can read from it. The checks are
			// restored before FillComboBox so the filter applies to this render.
			_session = requestParams.Session;
			LoadCheckedValues();
			FillComboBox(Value);
			base.IndexB(requestParams);
		}
		#endregion - - - - - - GPC overrides - - - - - -


		#region - - - - - - Save checked values - - - - - -
		/// <summary>
		/// Serializes the names of the connections that are checked, separated by ";;"
		/// </summary>
		/// <returns></returns>
		private string GetCheckedValues() {
			// Example: checked type names A and B give "A;;B"; no checked names give an empty
			// string.
			if (_checkList == null) {
				return string.Empty;
			}

			List<string> from = _checkList
					.Where(x => x.Value.Checked)
					.Select(x => x.Key)
					.ToList();

			if (from.Count == 0) {
				return string.Empty;
			}

			return string.Join(";;", from);
		}

		private void SaveCheckedValues() {
			if (_session == null) {
				return;
			}

			var serializedValues = GetCheckedValues();
			_session.AddOrUpdatePersistentSessionData(CONNECTION_COMBO_FILTERED, serializedValues);
		}

		private void LoadCheckedValues() {
			string serializedValues;
			// With no session or no saved entry, the checkboxes keep their defaults.
			if (_session == null || !_session.TryGetPersistentSessionData(CONNECTION_COMBO_FILTERED, out serializedValues)) {
				return;
			}

			// Example: "A;;B" checks the boxes named A and B and unchecks every other box; a saved
			// empty string unchecks all of them. Names without a checkbox are skipped.
			var arr = serializedValues.Split(new string[] { ";;" }, StringSplitOptions.RemoveEmptyEntries);

			var loadedValues = new List<OzGPC_CheckBox>();
			foreach (string item in arr) {
				OzGPC_CheckBox checkedObj;
				if (!TryFindCheckBox(item, out checkedObj)) {
					continue;
				}

				if (checkedObj != null) {
					loadedValues.Add(checkedObj);
				}
			}

			foreach (var ch in _checkList.Values) {
				if (ch == null) {
					continue;
				}
				if (loadedValues.Contains(ch)) {
					ch.Check();
				}
				else {
					ch.UnCheck();
				}
			}
		}

		private bool TryFindCheckBox(string key, out OzGPC_CheckBox checkBox) {
			checkBox = null; 
				try {
                    // Linear scan; when no key matches, FirstOrDefault yields a default pair whose
                    // Value is null, so the result is false.
                    var found= _checkList.FirstOrDefault(x => x.Key.ToString() == key);
					checkBox = found.Value;
					if (checkBox == null) {
						return false;
					}
					else {
						return true;
					}

            }
			catch {
				// Any exception during the lookup also counts as not found.
				return false;
			}
		}
		#endregion - - - - - - Save checked values - - - - - -


		#region - - - - - - Init checkbox list - - - - - -
		private void InitCheckBoxList() {
			var list = new OzGPC_List() {
				ItemDistance = "0"
			};
			list.AddClass("ComboFilterList");
			// The z-index and the fixed or absolute position come from the constructor, so the
			// panel can overlay surrounding content.
			list.CSS.Box.ZIndex = _zIndex.ToString();
			if (_isFixed) {
				list.CSS.Box.Position = BoxPosition.Fixed;
			}
			else {
				list.CSS.Box.Position = BoxPosition.Absolute;
			}
			
			list.CSSUpdate();

			//container
			var container = new OzGPC_ContainerObject(_checkItems);
			container.AddClass("MultiCheckboxContainer");
			// The checkbox container starts hidden with a 158px height cap; the cog's click script
			// toggles it by container ID.
			container.CSS.Box.Display = BoxDisplay.None;
			container.CSS.Box.Width = "100%";
			container.CSS.Box.MaxHeight = "158px";
			container.CSSUpdate();

			//icon
			var icon = new OzGPC_Image("OzGPC_SmartWelcome_Cog.svg");
			icon.AddClass("ComboFilterIcon");
			icon.JS.Script.InitScript(OzScriptType.OnClick);
			icon.JS.Script.OnClick.Function = new OzJSFunction("ToggleMultiCheckBox('" + container.ID + "');");

			// Appended with += so earlier OnLoad script is kept; it passes the panel and container
			// IDs to the client side.
			OnLoad += " InitMultiCheckBoxOut('" + list.ID + "', '" + container.ID + "');";

			list.AddItems(container, icon);

			_horizontalList.Add(list);
		}

		private void FillCheckList() {
			if (_checkItems == null || _checkList == null) {
				return;
			}

			OzQuery<OzC> items = OzConnectionManager.Instance.Select();
			// Names come from visible connections and any OzC_Any. They are deduplicated and
			// sorted, so three visible connections of two types give two checkboxes in name order.
			List<string> nameOfItems = items.Where(x => x.GetVisiblity() == OzVisibility.Visible
				|| x is OzC_Any).Query().Select(x => x.EntityDescription.NiceTypeName)
				.Distinct().ToList();
			nameOfItems.Sort();

			foreach (string item in nameOfItems) {
				OzGPC_CheckBox check = createCheckBox(item);
				_checkList.Add(item, check);
				var listedItem = createLabeledCheckBox(check);
				_checkItems.Add(listedItem);
			}
		}

		private void ClearCheckList() {
			if (_checkList != null) {
				foreach (var item in _checkList.Values) {
					if (item != null) {
						// Handlers are detached before the checkboxes are dropped so that removed
						// boxes no longer trigger FillComboBox.
						item.OnInputValueChanged -= Check_OnInputValueChanged;
					}
				}
				_checkList.Clear();
			}
			if(_checkItems != null) {
				foreach (var item in _checkItems) {
					if (item != null) {
						item.Dispose();
					}
				}
				_checkItems.Clear();
			}
		}

		private OzGPC_CheckBox createCheckBox(string item) {
			var check = true;
			// Default is checked. A match in _defaultHide unchecks it, and a match in
			// _defaultShow, tested second, checks it again, so a type in both lists starts
			// checked.
			if (_defaultHide.FirstOrDefault(x => OzA_NiceTypeName.Get(x).Name == item.ToString()) != null) {
				check = false;
			}
			if (_defaultShow.FirstOrDefault(x => OzA_NiceTypeName.Get(x).Name == item.ToString()) != null) {
				check = true;
			}
			var check2 = new OzGPC_CheckBox(item, check);
			check2.OnInputValueChanged += Check_OnInputValueChanged;
			return check2;
		}

		private void Check_OnInputValueChanged(object sender, OzAjaxUpdateArgs_WithItemT<bool> e) {
			if (_connectionCombo == null) {
				return;
			}

			// Refills the combo from the new checks, redraws only the combo, then stores the
			// checks if a session is known.
			FillComboBox();
			_connectionCombo.Refresh();
			SaveCheckedValues();
		}

		private OzGPC createLabeledCheckBox(OzGPC_CheckBox checkBox) {
			OzGPC_List item = new OzGPC_List() {
				Orientation = OzListItemType.Horizontal,
				ItemDistance = "3px"
			};
			// The row's label text is the checkbox's Name.
			item.AddItems(checkBox, new OzGPC_Label(checkBox.Name));
			return item;
		}

		#endregion - - - - - - Init checkbox list - - - - - -


		#region - - - - - - Init combobox - - - - - -
		private void InitComboBox() {
			_connectionCombo = new OzGPC_ComboBox<OzC>("Connections", "- No connection found -");
			_connectionCombo.AddClass(CONNECTION_COMBO_FILTERED);
			_horizontalList.Add(_connectionCombo);
		}

		/// <summary>
		/// Updates the connection combobox based on the current state
		/// </summary>
		/// <param name="value">in case the user creates a new connections, we harcode it this way for the sake of CHATCONNECTION create</param>
		protected virtual void FillComboBox(OzC value = null) {
			if (_checkList == null || _connectionCombo == null) {
				return;
			}

			// Keeps only connections whose nice type name is checked, ordered by ID.
			List<string> checkedItems = _checkList
					.Where(x => x.Value.Checked)
					.Select(x => x.Key)
					.ToList();

			List<OzC> connections = OzConnectionManager.Instance
				.Select()
				.Where(x => checkedItems.Contains(x.EntityDescription.NiceTypeName))
				.OrderBy(x=>x.ID).Query();

			if (_connectionCombo == null) {
				return;
			}

			// Read before Clear so the earlier selection can be chosen again when no explicit
			// value is given.
			var cachedValue = _connectionCombo.Value;

			_connectionCombo.Clear();
			// The null option appears only when the filter leaves nothing and no value must be
			// shown.
			if (connections.Count == 0 && value == null) {
				_connectionCombo.AddNullOption();
			}

			foreach (var item in connections) {
				if (!IsValidValue(item.ID)) {
					continue;
				}

				var selected = false;
				// An explicit value decides the selection; without one, the cached previous
				// selection is kept if it is still listed.
				if ((value == null && cachedValue != null && cachedValue == item)
					||(value != null && value == item)
					) {
					selected = true;
					_connectionCombo.Value = item;
				}
				var option = CreateOption(item, selected);
				_connectionCombo.AddOption(option);
			}

			//
			// If we have somewhere new connection, we need to put that to the options
			if (value != null) {
				// An explicit value that the filter excluded is inserted at the top so it can
				// still be selected.
				if (connections.Contains(value) == false) {
					var option = CreateOption(value, false);
					_connectionCombo.InsertOption(option, 0);
				}
				_connectionCombo.Value = value;
			}

			// When nothing is selected, the first connection that passes IsValidValue is chosen.
			// If every connection fails IsValidValue, a null option is added instead.
			if (_connectionCombo.Value == null) {
				if (connections.Count > 0) {

					var first = connections.Find(x => IsValidValue(x.ID));
					if (first == null) {
						_connectionCombo.AddNullOption();
					}
					else {
						_connectionCombo.Value = first;
					}
				}
			}
		}

		/// <summary>
		/// by overwriting this, you can keep some custom validation in the combobox. e.g. current user in routing table.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		protected virtual bool IsValidValue(string value) {
			// The base check accepts every connection ID; subclasses override it to drop entries
			// from the combo.
			return true;
		}

		private OzGPC_Option CreateOption(OzC item, bool selected = false) {
			// The label falls back to the ID unless the connection provides a display name; the
			// option's value is always the ID.
			var name = item.ID;
			if (item is IOzDisplayName) {
				var displayName = item as IOzDisplayName;
				name = displayName.GetDisplayName();
			}
			return new OzGPC_Option(name, item.ID, item, selected);
		}
		#endregion - - - - - - Init combobox - - - - - -


		#region - - - - - - IDisposable - - - - - -
		public override void Dispose() {
			if (IsDisposed) {
				return;
			}
			// Checked again under SYNC so that two concurrent Dispose calls do not tear down
			// twice.
			lock (SYNC) {
				if (IsDisposed) {
					return;
				}
				// Detached first, so the manager cannot call the handler while the fields below
				// are being released.
				OzConnectionManager.Instance.OnItemCountChanged -= Connection_OnItemCountChanged;
				ClearCheckList();
				if(_connectionCombo != null) {
					_connectionCombo.Dispose();
					_connectionCombo = null;
				}
				if (_horizontalList != null) {
					_horizontalList.Dispose();
					_horizontalList = null;
				}
				base.Dispose();
			}
		}
		#endregion - - - - - - IDisposable - - - - - -
	}
}
