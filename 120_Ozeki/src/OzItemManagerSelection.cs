using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A set of items chosen from another manager (the selection source); the items stay owned by
    /// the source, so removing one from the selection never disposes it.
    /// </summary>
    [DataContract(Name = "OzItemManagerSelectionOf{0}", Namespace = "Ozeki")]
    public class OzItemManagerSelection<T> : OzItemManager<T> where T : OzManagedItem, new()
    {
        private OzItemManager<T> _selectionSource;

        /// <summary>
        /// The manager the items are chosen from; the default manager of T when not set.
        /// </summary>
        public OzItemManager<T> SelectionSource
        {
            get { return _selectionSource ?? OzDefaultItemManagerList.GetDefaultItemManager<T>(); }
            set { _selectionSource = value; }
        }

        public OzItemManagerSelection()
        {
        }

        public OzItemManagerSelection(OzItemManager<T> selectionSource)
        {
            _selectionSource = selectionSource;
        }

        protected override bool OwnsItems
        {
            get { return false; }
        }

        /// <summary>
        /// The IDs of the chosen items, e.g. to store the selection.
        /// </summary>
        public List<string> ItemIDs
        {
            get { return GetItems().Select(x => x.ID).ToList(); }
        }

        /// <summary>
        /// Chooses the items of the selection source with these IDs in place of the chosen ones;
        /// IDs the source does not know are left out.
        /// </summary>
        public void SetItemIDs(List<string> ids)
        {
            Clear(false);
            if (ids == null)
                return;
            OzItemManager<T> source = SelectionSource;
            foreach (string id in ids)
            {
                T item = source?.FindItem(id);
                if (item != null)
                    Add(item);
            }
        }

        /// <summary>
        /// When set, an item updated here (e.g. renamed) is updated in the selection source too,
        /// if the source holds it.
        /// </summary>
        public bool RenameItemIfSelectionSourceMember { get; set; }

        /// <summary>
        /// When set, an item removed from the selection is removed from the selection source too
        /// (which owns it, so it is disposed there as asked).
        /// </summary>
        public bool RemoveFromSelectionSourceAsWell { get; set; }

        public override bool MasterUpdate(T item, bool raiseEvent = true)
        {
            if (!base.MasterUpdate(item, raiseEvent))
                return false;
            OzItemManager<T> source = SelectionSource;
            if (RenameItemIfSelectionSourceMember && source != null && source != this && item != null && source.ContainsKey(item.ID))
                source.MasterUpdate(item, raiseEvent);
            return true;
        }

        public override bool MasterRemove(T item, bool raiseEvent, bool DisposeAfterRemove)
        {
            if (!base.MasterRemove(item, raiseEvent, false))
                return false;
            OzItemManager<T> source = SelectionSource;
            if (RemoveFromSelectionSourceAsWell && source != null && source != this)
                source.MasterRemove(item, raiseEvent, DisposeAfterRemove);
            return true;
        }

        /// <summary>
        /// GridWithFormSelect gives the grid whose new-item form chooses from the selection source;
        /// the other types give the manager's own grid, form or both.
        /// </summary>
        public OzGPC Admin(OzEntityDescription entityDescription, OzAdminTypeForSelection type)
        {
            switch (type)
            {
                case OzAdminTypeForSelection.GridWithFormSelect:
                    return new OzGPC_GWF_Selection<T>(this, entityDescription ?? OzEntityDescription.Create(typeof(T)));
                case OzAdminTypeForSelection.Grid:
                    return Admin(entityDescription, OzAdminType.Grid);
                case OzAdminTypeForSelection.Form:
                    return Admin(entityDescription, OzAdminType.Form);
                default:
                    return Admin(entityDescription, OzAdminType.GridWithForm);
            }
        }
    }
}
