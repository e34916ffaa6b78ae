/*
 * Picker that offers combined-list items not yet selected, with a merge-rule combo and an Add
 * button. Init copies the item list and fills the options. Clicking Add marks the chosen item as
 * selected with the chosen rule and removes its option. Options are keyed by the item's Item.ID.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_SelectCombinedItem : OzGPC_List
    {
        private List<OzCombinedListItem> _combinedList;
        private OzGPC_ComboBox_Enum<OzMergeRule> _cbRule;
        private OzGPC_ComboBox _cbItems;
        private OzGPC_Button _btnAdd;

        public OzGPC_SelectCombinedItem() {
            ItemDistance = "5px";

            var label = new OzGPC_Label("Add new item:") { Bold = true };
            _cbRule = new OzGPC_ComboBox_Enum<OzMergeRule>();
            _cbRule.CSS.Box.Width = "80px";
            _cbRule.CSSUpdate();

            _cbItems = new OzGPC_ComboBox();
            _cbItems.CSS.Box.MaxWidth = "186px";
            _cbItems.CSSUpdate();
            _btnAdd = new OzGPC_Button("Add");
            _btnAdd.JS.OnClick += Add_OnClick; ;
            var list = new OzGPC_List() { Orientation = OzListItemType.Vertical, ItemDistance = "5px" };
            list.IsResponsive = true;
            list.CSS.Box.PaddingRight = "5px";
            list.CSS.Box.Height = "25px";
            list.CSSUpdate();
            list.AddItems(_cbRule, _cbItems, _btnAdd);
            AddItems(label, list);
        }

        /// <summary>
        /// Replaces any earlier item list with a fresh copy; a null list leaves it empty and adds
        /// no options. Options that already exist are not cleared.
        /// </summary>
        public void Init(List<OzCombinedListItem> list)
        {
            _combinedList = new List<OzCombinedListItem>();
            if (list != null)
            {
                foreach (OzCombinedListItem item in list)
                {
                    _combinedList.Add(item);
                }
                UpdateOptions(list);
            }
        }

        /// <summary>
        /// The first option added to an empty combo is always made the selected one. Items already
        /// offered with the same Item.ID, or already marked selected, are skipped.
        /// </summary>
        public void AddOption(OzCombinedListItem item, bool isSelected = false)
        {
            if (_cbItems.Options.Count == 0)
            {
                isSelected = true;
            }
            if (ContainsOption(item) || item.IsSelected)
            {
                return;
            }
            _cbItems.AddOption(new OzGPC_Option(item.Item.Name, item.Item.ID, isSelected));
            _cbItems.Refresh();
        }

        private bool ContainsOption(OzCombinedListItem item)
        {
            return _cbItems.Options.Find(x => x.Value == item.Item.ID) != null;
        }

        public void UpdateOptions(List<OzCombinedListItem> items)
        {
            items.ForEach(x => AddOption(x));
        }

        /// <summary>
        /// For example, with options A and B and A selected, Add sets A's Rule from the rule combo,
        /// marks A as selected, removes A's option and selects B at index 0. With no options, the
        /// click does nothing.
        /// </summary>
        private void Add_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (_cbItems.Options.Count > 0)
            {
                var option = _cbItems.Options.Find(x => x.IsSelected);
                // AddOption stores Item.ID as the option value, so the item is found by that ID.
                var item = _combinedList.Find(x => x.Item.ID == option.Value);
                item.Rule = _cbRule.Value;
                item.IsSelected = true;

                _cbItems.Options.Remove(option);
                if (_cbItems.Options.Count > 0)
                {
                    _cbItems.SelectedIndex = 0;
                }
                _cbItems.Refresh();
            }
        }

        /// <summary>
        /// IsDisposed is rechecked under the lock, and the Add handler is detached before the
        /// button is disposed.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;

            lock (SYNC)
            {
                if (IsDisposed) return;

                if (_cbRule != null)
                {
                    _cbRule.Dispose();
                    _cbRule = null;
                }
                if (_cbItems != null)
                {
                    _cbItems.Dispose();
                    _cbItems = null;
                }
                if (_btnAdd != null)
                {
                    _btnAdd.JS.OnClick -= Add_OnClick; ;
                    _btnAdd.Dispose();
                    _btnAdd = null;
                }

                base.Dispose();
            }
        }

    }
}
