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

        public override bool MasterRemove(T item, bool raiseEvent, bool DisposeAfterRemove)
        {
            return base.MasterRemove(item, raiseEvent, false);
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
