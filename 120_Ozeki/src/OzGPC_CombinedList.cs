/*
 * Edits an OzCombinedList<T,U> in a form. A list of GUIs for the selected items sits above an
 * OzGPC_SelectCombinedItem picker and an empty "SelectedItems" hidden input. SetValue binds the
 * control to a list and follows its OnAdded and OnDeleted events, each of which updates both the
 * picker and the selected list. TryParse merges the same list and hands it back.
 */
using System.Linq;

namespace Ozeki
{
    public class OzGPC_CombinedList<T, U> : OzGPC_List, IInput, IName, IOzInputCollection where T : OzManagedItemWithName, new() where U : OzManagedItemWithName, new ()
    {
        private OzGPC_List _selectedList;
        private OzGPC_SelectCombinedItem _selectItemCombo;
        private OzCombinedList<T, U> _combinedList;

        public OzGPC_CombinedList() : base()
        {
            ItemDistance = "10px";
            var serialized = new OzGPC_HiddenInput("SelectedItems", "");

            _selectedList = new OzGPC_List() { ItemDistance = "10px" };
            _selectItemCombo = new OzGPC_SelectCombinedItem();
            AddItems(_selectedList, _selectItemCombo, serialized);
        }

        public string Name { get; set; }

        /// <summary>
        /// Handlers are detached from a previously bound list first, so the old list stops updating
        /// this control. Items already selected are replayed through the add handler so their GUIs
        /// appear, since only later changes arrive by event.
        /// </summary>
        public void SetValue(object value)
        {
            if (_combinedList != null)
            {
                _combinedList.OnAdded -= CombinedList_OnAdded;
                _combinedList.OnDeleted -= CombinedList_OnDeleted;
            }
            _combinedList = value as OzCombinedList<T,U>;
            _combinedList.OnAdded += CombinedList_OnAdded;
            _combinedList.OnDeleted += CombinedList_OnDeleted;
            _selectItemCombo.Init(_combinedList.Items);

            _combinedList.Selected.ForEach(x => CombinedList_OnAdded(null, new CombinedItemAddedArgs(x)));
        }

        /// <summary>
        /// Fails with a null result while nothing is selected. Otherwise Merge is called on the
        /// bound list before it is returned as the parsed value.
        /// </summary>
        public bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            if (_combinedList.Selected.Count == 0)
            {
                to = null;
                return false;
            }

            _combinedList.Merge();
            to = _combinedList;
            return true;
        }

        private void CombinedList_OnDeleted(object sender, CombinedItemDeletedArgs e)
        {
            UpdateSelectedList(e.Item, true);
        }

        private void CombinedList_OnAdded(object sender, CombinedItemAddedArgs e)
        {
            UpdateSelectedList(e.Item);
        }

        /// <summary>
        /// AddOption runs in both cases and skips items that are already offered or marked
        /// selected, so an added item stays out of the picker. A deleted item is offered again once
        /// it is no longer marked selected. Deleting removes the first child of type
        /// OzGPC_CombinedList whose ItemID equals the item's ID.
        /// </summary>
        private void UpdateSelectedList(OzCombinedListItem item, bool delete = false)
        {

            _selectItemCombo.AddOption(item);
            if (delete)
            {
                OzGPC guiToDelete = _selectedList.ItemsCopy.FirstOrDefault(x => x is OzGPC_CombinedList && (x as OzGPC_CombinedList).ItemID == item.ID);
                if (guiToDelete != null)
                {
                    _selectedList.Remove(guiToDelete, true);
                }
            }
            else
            {
                _selectedList.Add(item.GetGui());
            }
            _selectedList.Refresh();
        }

        /// <summary>
        /// IsDisposed is tested again under the lock, so two concurrent calls cannot both dispose.
        /// The bound list is unsubscribed and disposed together with this control.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;

            lock (SYNC)
            {
                if (IsDisposed) return;

                if (_selectedList != null)
                {
                    _selectedList.Dispose();
                    _selectedList = null;
                }
                if (_selectItemCombo != null)
                {
                    _selectItemCombo.Dispose();
                    _selectItemCombo = null;
                }
                if (_combinedList != null)
                {
                    _combinedList.OnAdded -= CombinedList_OnAdded;
                    _combinedList.OnDeleted -= CombinedList_OnDeleted;
                    _combinedList.Dispose();
                    _combinedList = null;
                }


                base.Dispose();
            }
        }

        public void SetValue(object item, OzPropertyTreeItem ex) {
            SetValue(item); 
        }

        
        /// <summary>
        /// Ignores the form values and delegates to the simpler TryParse.
        /// </summary>
        public bool TryParse(OzHttpRequestParams request, object sender, System.Collections.Generic.Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection, out object to, System.Collections.Generic.List<OzInvalidValue> invalidValues)
        {
            return TryParse(request, sender, "", out to);
        }

        public void SetValueOfObject(System.Collections.Generic.Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection)
        {
            //Does nothing
        }

    }
}
