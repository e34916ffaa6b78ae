/*
 * A recipient picker for web forms. It has an editable combo box filled with address book names
 * plus caller-given options, an Add button, and a list of picked entries handled in the browser by
 * AddressListEditor.js. The server keeps the picked entries in _addedOptions, which changes
 * through the browser's add and remove actions, SetValue and TryParse. On each render the browsers
 * are told to drop the picked entries from the combo. When the number of address books changes,
 * the combo is rebuilt and the picked list is cleared.
 */
namespace Ozeki;

using System.Collections.Generic;

using System.Linq;

public class OzGPC_AddressListEditor : OzGPC_List, IInput, IName
{
   public OzGPC_ComboBoxEditable Combo;
   private OzGPC_List _addressList;
   /// <summary>
   /// Entries picked so far. The list is created in Init, which every constructor runs before
   /// anything else uses it.
   /// </summary>
   private List<string> _addedOptions;
   /// <summary>
   /// Options given by the caller, kept apart so they can be added again after the book names
   /// whenever the combo is rebuilt.
   /// </summary>
   private List<string> _customOptions = new List<string>();

   protected override List<OzHtmlHead> HeadElements()
   {
      var heads = base.HeadElements();

      heads.Add(new OzHtmlHead_Script("AddressListEditor.js"));
      heads.Add(new OzHtmlHead_CSS("AddressListEditor.css"));

      return heads;
   }

   public List<string> AddedOptions
   {
      get { return optionsPlusTextInEditor(); }
   }

   /// <summary>
   /// Adds the combo's unsubmitted text to the picked entries. For example, picked {a, b} with text
   /// c gives a new list {a, b, c}. With text b or empty text, the stored list itself is returned,
   /// not a copy.
   /// </summary>
   private List<string> optionsPlusTextInEditor()
   {
      if (string.IsNullOrEmpty(Combo.TextInEditor))
         return _addedOptions;

      if (_addedOptions.Contains(Combo.TextInEditor))
         return _addedOptions;

      return _addedOptions.Union(new List<string> { Combo.TextInEditor }).ToList();
   }

   public string Name
   {
      get { return Combo.InputBox.Name; }
      set { Combo.InputBox.Name = value; }
   }

   public OzGPC_AddressListEditor(string value = "")
   {
      ItemDistance = "5px";
      Init(GetAddressBooks(), value);
   }

   public OzGPC_AddressListEditor(List<string> options, string value = "")
   {
      ItemDistance = "5px";

      _customOptions.AddRange(options);

      var options_ = GetAddressBooks();
      options_.AddRange(options);

      Init(options_, value);
   }

   /// <summary>
   /// The chained constructor has already run Init, which creates _addedOptions, so the extra
   /// entries can be appended here.
   /// </summary>
   public OzGPC_AddressListEditor(List<string> options, List<string> addedOptions, string value = "")
      : this(options, value)
   {
      _addedOptions.AddRange(addedOptions);
   }

   private void Init(List<string> options, string value)
   {
      CSS.Box.Position = BoxPosition.Relative;
      CSSUpdate();

      _addressList = new OzGPC_List { ItemDistance = "5px" };
      _addedOptions = new List<string>();
      OzAddressbookManager.Instance.OnItemCountChanged += AddressBook_OnItemCountChanged;
      // _addressList is created before createComboList because the Add button and key-up scripts
      // embed its ID.
      AddItems(_addressList, createComboList(options, value));
   }

   private OzGPC createAddButton()
   {
      var addButton = new OzGPC_Button("Add");
      addButton.CSS.Box.MarginLeft = "5px";
      addButton.CSSUpdate();
      addButton.JS.Script.OnClick.Function.Custom =
         "AddToList('" + Combo.InputBox.ID + "', '" + ID + "', '" + _addressList.ID + "', '" + Combo.ID + "');";
      return addButton;
   }

   private OzGPC createCombo(List<string> options, string value)
   {
      Combo = new OzGPC_ComboBoxEditable("Recipients");
      Combo.CSS.Box.Width = "100%";
      Combo.CSSUpdate();
      foreach (string option in options)
         Combo.AddOption(option);

      Combo.InputBox.Value = value;

      Combo.InputBox.JS.Script.InitScript(OzScriptType.OnKeyUp);

      Combo.InputBox.JS.Script.OnKeyUp.Function.Custom =
         "AddToListEnter('" + Combo.InputBox.ID + "', '" + ID + "', '" + _addressList.ID +
         "', '" + Combo.ID + "', event);";
      Combo.InputBox.JS.Script.OnKeyUp.Function.IsStopPropagation = false;
      Combo.InputBox.JS.Script.OnKeyUp.Function.SendDefault = true;

      return Combo;
   }

   private OzGPC createComboList(List<string> options, string value)
   {
      var comboList = new OzGPC_List { Orientation = OzListItemType.Horizontal, ItemDistance = "0" };
      comboList.CSS.Box.Width = "100%";
      comboList.CSSUpdate();

      // C# evaluates arguments left to right, so createCombo sets Combo before createAddButton
      // reads Combo.InputBox.ID.
      comboList.AddItems(createCombo(options, value), createAddButton());
      return comboList;
   }

   public void ClearAddedList()
   {
      _addedOptions.Clear();

      // The server list and each browser's list are cleared together, so the two stay the same.
      ExecuteInAllBrowsers("ClearAddedList('" + _addressList.ID + "');");
   }

   public override void OnClientActionReceived(OzHttpRequestParams request)
   {
      string action = string.Empty;
      // The browser reports each pick or removal. A missing or unknown action changes nothing, and
      // empty values are ignored. Duplicates are not checked here, and Remove drops only the first
      // match.
      request.RequestParamList.TryGetValue("action", out action);

      string pushed;
      string removed;
      switch (action)
      {
         case "add":
            request.RequestParamList.TryGetValue("added", out pushed);
            if (!string.IsNullOrEmpty(pushed))
               _addedOptions.Add(pushed);
            break;

         case "remove":
            request.RequestParamList.TryGetValue("removed", out removed);
            if (!string.IsNullOrEmpty(removed))
               _addedOptions.Remove(removed);
            break;
      }
   }

   public override void IndexB(OzHttpRequestParams r)
   {
      // Runs on each render, so entries already picked are not offered again in the combo.
      foreach (var option in _addedOptions)
      {
         // Each option goes into a single-quoted script string. Backslashes are doubled first,
         // before quotes and line breaks add backslashes of their own. For example, a'b becomes
         // a\'b, and a line break becomes \n.
         var escapedOption = (option ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'")
            .Replace("\r", "\\r").Replace("\n", "\\n");
         ExecuteInAllBrowsers("RemoveFromCombo('" + ID + "', '" + _addressList.ID + "', '" + Combo.ID + "', '" +
                              escapedOption + "');");
      }

      base.IndexB(r);
   }

   public void SetValue(object value)
   {
      // Values other than List<string> are ignored, and entries are appended rather than replacing
      // the current ones.
      if (value is List<string>)
      {
         var toValue = value as List<string>;
         _addedOptions.AddRange(toValue);
      }
   }

   public bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
   {
      // A non-empty To value that is not already picked is added. The result is always the live
      // _addedOptions list, and parsing never fails.
      if (request.RequestParamList.ContainsKey("To"))
      {
         var key = request.RequestParamList["To"];
         if (!string.IsNullOrEmpty(key) && !_addedOptions.Contains(key))
            _addedOptions.Add(key);
      }

      to = _addedOptions;

      return true;
   }

   private List<string> GetAddressBooks()
   {
      return OzAddressbookManager.Instance.Select(x => x.Name);
   }

   private void AddressBook_OnItemCountChanged(object sender, System.EventArgs e)
   {
      // The combo is rebuilt from the current book names followed by the custom options, and it is
      // refreshed only after the picked list is cleared.
      List<string> addressBooks = GetAddressBooks();
      addressBooks.AddRange(_customOptions);

      Combo.Clear();
      foreach (var ab in addressBooks)
      {
         Combo.AddOption(ab);
      }

      // Has to clear the added list's content if new addressbook is added
      // or if an existed addressbook is deleted
      ClearAddedList();

      Combo.Refresh();
   }

   public override void Dispose()
   {
      if (IsDisposed)
         return;

      lock (SYNC)
      {
         if (IsDisposed)
            return;

         // Unsubscribing from the singleton manager stops it from holding this editor and calling
         // into a disposed Combo.
         OzAddressbookManager.Instance.OnItemCountChanged -= AddressBook_OnItemCountChanged;

         if (Combo != null)
         {
            Combo.Dispose();
            Combo = null;
         }

         if (_addressList != null)
         {
            _addressList.Dispose();
            _addressList = null;
         }

         base.Dispose();
      }
   }
}
