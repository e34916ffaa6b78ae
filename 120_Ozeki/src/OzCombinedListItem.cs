using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// One source item of a combined list with the merge rule it takes part with. Setting
    /// IsSelected raises OnSelectedChanged, which the owning list turns into its added/deleted events.
    /// Only ItemID, Rule and IsSelected are stored; Item is looked up again after loading.
    /// </summary>
    [DataContract(Name = nameof(OzCombinedListItem), Namespace = "Ozeki")]
    public class OzCombinedListItem
    {
        private bool _isSelected;

        public event EventHandler OnSelectedChanged;

        public OzCombinedListItem()
        {
        }

        public OzCombinedListItem(OzManagedItemWithName item)
        {
            Item = item;
            ItemID = item?.ID;
        }

        [DataMember]
        public string ItemID { get; set; }

        [DataMember]
        public OzMergeRule Rule { get; set; }

        public OzManagedItemWithName Item { get; set; }

        public string ID
        {
            get { return ItemID; }
        }

        public string Name
        {
            get { return Item?.Name; }
        }

        [DataMember]
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                OnSelectedChanged.Raise(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The row shown for a selected item: its rule, its name and a Remove button that unselects it.
        /// </summary>
        public OzGPC GetGui()
        {
            return new OzGPC_CombinedList(this);
        }

        public override string ToString()
        {
            return OzA_NiceTypeName.Get(Rule) + " " + Name;
        }
    }
}
