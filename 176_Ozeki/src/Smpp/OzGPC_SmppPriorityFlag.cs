/*
 * Edits an OzSmpp_PriorityFlag on a form as five radio buttons: Bulk, Normal, Urgent and Very
 * urgent, plus Other with a 0–255 number picker. Buttons are matched by their Name, which is the
 * same text as their label. SetValue checks the button whose name equals the flag's nice name, and
 * TryParse maps the checked button's name back to a flag. Clicking a button runs
 * RadioButton_OnChange, which keeps only that button checked. Dispose unhooks those handlers and
 * releases the child controls under the SYNC lock.
 */
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;

using Ozeki.Libs.Rest;

namespace Ozeki.Smpp
{
  public class OzGPC_SmppPriorityFlag : OzGPC_List, IInput, IName
  {
    #region Properties
    /// <summary>
    /// Holds the radio buttons in creation order. SetValue and TryParse search this list by Name.
    /// </summary>
    List<OzGPC_RadioButton> _items;
    OzGPC_NumberPickerInt _otherValue;
    #endregion

    #region Constructor

    public OzGPC_SmppPriorityFlag()
    {
      ItemDistance = "5px";

      _items = new List<OzGPC_RadioButton>(5);
      // The 0–255 range matches a byte, so the byte cast in TryParse keeps the value.
      _otherValue = new OzGPC_NumberPickerInt(0, 255);

      OzGPC_HiddenInput hNameComponent = new OzGPC_HiddenInput("PriorityFlag", "");
      OzGPC_List bulkOption = CreateOption(OzA_NiceTypeName.Get(OzSmpp_PriorityFlag.FlagType.Bulk));
      OzGPC_List normalOption = CreateOption(OzA_NiceTypeName.Get(OzSmpp_PriorityFlag.FlagType.Normal));
      OzGPC_List urgentOption = CreateOption(OzA_NiceTypeName.Get(OzSmpp_PriorityFlag.FlagType.Urgent));
      OzGPC_List vUrgentOption = CreateOption(OzA_NiceTypeName.Get(OzSmpp_PriorityFlag.FlagType.VeryUrgent));

      OzGPC_List otherOption = CreateOther();

      AddItems(hNameComponent, bulkOption, normalOption, urgentOption, vUrgentOption, otherOption);
    }

    /// <summary>
    /// The button's name and its label text are the same string. That text is the key that SetValue
    /// and TryParse compare.
    /// </summary>
    OzGPC_List CreateOption(string name)
    {
      OzGPC_RadioButton radioButton = new OzGPC_RadioButton(name, string.Empty);
      radioButton.JS.OnChange += RadioButton_OnChange;
      radioButton.CSS.Box.Width = "20px";
      radioButton.CSSUpdate();
      _items.Add(radioButton);
      OzGPC_Label label = new OzGPC_Label(name);

      OzGPC_List list = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "5px" };
      list.Add(radioButton);
      list.Add(label);

      return list;
    }

    OzGPC_List CreateOther()
    {
      // TryParse recognizes this button by the literal "Other". SetValue picks it by the nice name
      // of FlagType.Other, so both must be the same text.
      OzGPC_List option = CreateOption("Other");
      option.Add(_otherValue);
      return option;
    }

    void RadioButton_OnChange(object sender, OzAjaxUpdateArgs e)
    {
      _items.ForEach(x => { x.IsChecked = false; x.Refresh(); });
      ((OzGPC_RadioButton)sender).IsChecked = true;
      ((OzGPC_RadioButton)sender).Refresh(); // this is for aesthetic reasons
    }
    #endregion

    #region IInput members

    public string Name
    {
      get;
      set;
    }

    public void SetValue(object value)
    {
      // A null value, or one that is not an OzSmpp_PriorityFlag, throws here.
      OzSmpp_PriorityFlag.FlagType eValue = ((OzSmpp_PriorityFlag)value).EValue;
      byte bValue = ((OzSmpp_PriorityFlag)value).Value;
      string name = OzA_NiceTypeName.Get(eValue);

      // The picker changes only for Other. For the named priorities it keeps its last value.
      if (eValue == OzSmpp_PriorityFlag.FlagType.Other)
      {
        _otherValue.Value = bValue;
        _otherValue.Refresh();
      }

      _items.ForEach(x => x.IsChecked = (x.Name == name ? true : false));
    }

    /// <summary>
    /// Builds the result from the control's own state. If no button is checked or the conversion
    /// throws, it returns false and null. Example: Other checked with 42 in the picker yields a
    /// flag of value 42.
    /// </summary>
    public bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
    {
      try
      {
        OzGPC_RadioButton defItem = _items.Find(delegate(OzGPC_RadioButton x) { return x.IsChecked; });

        if (defItem != null)
        {
          if (defItem.Name == "Other")
          {
            to = new OzSmpp_PriorityFlag((byte)_otherValue.Value);
          }
          else
          {
            to = new OzSmpp_PriorityFlag(OzA_NiceTypeName.GetEnumFromAttributeName<OzSmpp_PriorityFlag.FlagType>(defItem.Name));
          }

          return true;
        }
      }
      catch
      {
      }

      to = null;
      return false;
    }
    #endregion

    #region Dispose

    /// <summary>
    /// Checked once without the lock to return early, and again inside it in case another thread
    /// disposed the control in the meantime.
    /// </summary>
    public override void Dispose()
    {
      if (IsDisposed)
      {
        return;
      }

      lock (SYNC)
      {
        if (IsDisposed)
        {
          return;
        }

        if (_items != null)
        {
          // Handlers are removed before disposing, so the buttons stop pointing back at this
          // control.
          _items.ForEach(x => { x.JS.OnChange -= RadioButton_OnChange; x.Dispose(); });
          _items.Clear();
          _items = null;
        }

        if (_otherValue != null)
        {
          _otherValue.Dispose();
          _otherValue = null;
        }

        base.Dispose();
      }
    }

    #endregion
  }
}
