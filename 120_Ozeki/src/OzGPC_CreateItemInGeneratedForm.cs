/*
 * Temporarily replaces an enclosing generated form with a form for inserting a new item. The
 * constructor finds the generated form in the request, builds an insert form through a multi-type
 * form provider, and swaps itself into the form's parent container. When the insert completes or
 * is cancelled, the original form is put back and the parent refreshed. An item is stored either
 * in the given manager or, in some cases, in the default manager for its own type.
 */
using System;
using Ozeki;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Ozeki.Common;
namespace Ozeki
{
    public class OzGPC_CreateItemInGeneratedForm<T> : OzGPC_Container where T : OzManagedItem, new()
    {
        #region Fields

        private OzItemManager<T> _manager;
        private OzGWF_FormProvider4GeneratedFormMultiType _typeSelector;
        /// <summary>
        /// The runtime type of the object edited in the enclosing form.
        /// </summary>
        private Type _type;
        private OzGPC_GForm gform;
        private OzGPC_Container container;
        private OzGPC parent;

        #endregion Fields

        #region Constructors

        public OzGPC_CreateItemInGeneratedForm(OzItemManager<T> Manager, Type type, OzHttpRequestParams r)
        {
            gform = r.GetParent<OzGPC_GForm>();
            if (gform == null)
            {
                // Without an enclosing generated form, nothing is built or displayed.
                return;
            }
            parent = r.GetParentOf(gform);
            container = parent as OzGPC_Container;
            _type = gform.DataObject.GetType();
            _manager = Manager;

            _typeSelector = new OzGWF_FormProvider4GeneratedFormMultiType(typeof(T));

            // An explicit selector type takes precedence; otherwise the provider offers types from
            // the manager.
            if (type != null)
            {
                _typeSelector.TypeSelectorType = type;
            }
            else
            {
                _typeSelector.ItemManager = Manager;
            }

            var model = _typeSelector.GetFormForInsert(r, typeof(T), r.ForceRefresh);
            _typeSelector.OnDataForInsertAvailable += Form_OnDataForInsertAvailable;
            _typeSelector.OnDataCancelled += Form_OnDataCanceled;

            Content = model;
            // Shows the insert form in place of the enclosing form and redraws the parent.
            container.Change(this);
            parent.Refresh();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Follows Content through nested containers until a generated form is found, and records
        /// its edited type. Returns false when the chain reaches something that is neither a
        /// container nor a form.
        /// </summary>
        private bool CheckContainer(OzGPC container)
        {
            var gform = container as OzGPC_GForm;
            if (gform == null)
            {
                var c = container as OzGPC_Container;
                if (c == null)
                {
                    return false;
                }
                return CheckContainer(c.Content);
            }

            _type = gform.DataObject.GetType();
            return true;
        }

        private void Form_OnDataCanceled(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            Rollback(e.Request);
        }

        private void Form_OnDataForInsertAvailable(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            var newItem = e.Item as T;

            // True when the new item's type equals or is a base of the edited type.
            var isSubclassOfType = newItem != null && newItem.GetType().IsAssignableFrom(_type);
            // Items that are not T, and items whose type matches the edited form, go to their
            // type's default manager. That path cancels the enclosing form instead of rolling
            // back.
            if (newItem == null || isSubclassOfType)
            {
                var obj = e.Item as OzManagedItem;
                var defItemMng = OzDefaultItemManagerList.GetDefaultItemManager(obj.GetType());
                if (defItemMng != null)
                {
                    string reasonIfFalse;
                    defItemMng.MasterAdd(obj, OzUpdateEventType.Added, out reasonIfFalse);
                    gform.CallOnCancel(e);
                    return;
                }
            }

            // Otherwise the item is added to the given manager and the original form is restored.
            _manager.Add(newItem);
            Rollback(e.Request);
        }

        /// <summary>
        /// Points the selector at the originally edited type's default manager and puts the
        /// enclosing form back in place of the insert form.
        /// </summary>
        private void Rollback(OzHttpRequestParams r)
        {
            _typeSelector.ItemManager = OzDefaultItemManagerList.GetDefaultItemManager(_type);
            container.Change(gform);
            parent.Refresh();
        }

        #endregion Methods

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
                // Unhooks the insert and cancel events before disposing the provider.
                if (_typeSelector != null)
                {
                    _typeSelector.OnDataForInsertAvailable -= Form_OnDataForInsertAvailable;
                    _typeSelector.OnDataCancelled -= Form_OnDataCanceled;
                    _typeSelector.Dispose();
                    _typeSelector = null;
                }
                base.Dispose();
            }
        }
    }
}
