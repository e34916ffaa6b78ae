/*
 * Filters and orders the registered types, builds a display control of a configurable type to show
 * them, and forwards that control's selection events through CallOnTypeSelected. Dispose
 * unsubscribes and disposes the control once.
 */
using System;
using System.Collections.Generic;
namespace Ozeki
{
    public class OzTypeSelectorWithIcon : OzTypeSelector
    {
        /// <summary>
        /// Must name an OzGPC that implements IOzTypeSelected and takes the ordered
        /// List&lt;Type&gt; as its constructor argument, or InitGPC fails.
        /// </summary>
        public Type TypeSelectorGPC = typeof(OzGPC_TypeSelectorDisplay);

        /// <summary>
        /// The default keeps every type; overrides may drop or substitute types before ordering.
        /// </summary>
        protected virtual List<Type> GetFilteredTypeList(List<Type> tlist)
        {
            return tlist;
        }

        public override void InitGPC()
        {
            var filteredTypeList = GetFilteredTypeList(RegisteredTypeList);
            var orderedTypeList = OrderTypeList(filteredTypeList);
            _selectionList = (OzGPC)Activator.CreateInstance(TypeSelectorGPC, [orderedTypeList]);
            ((IOzTypeSelected)_selectionList).OnTypeSelected += OzTypeSelectorWithIcon_OnTypeSelected;

            CSS.Box.AlignItems = BoxAlignItems.Center;
            CSSUpdate();
            Add(new OzGPC_HtmlInclude(CreateDescriptionLabel()));

            Add(_selectionList);
        }

        private void OzTypeSelectorWithIcon_OnTypeSelected(
            object? sender,
            OzTypeArgs e)
        {
            CallOnTypeSelected(e);
        }

        private OzGPC _selectionList;
        public override void Dispose()
        {
            if (IsDisposed) return;
            // Re-checking inside the lock keeps two racing callers from both disposing.
            lock (SYNC)
            {
                if (IsDisposed) return;
                disposeGPC();
                base.Dispose();
            }
        }

        private void disposeGPC()
        {
            // Null if InitGPC never ran or disposal already happened.
            if (_selectionList == null) return;
            ((IOzTypeSelected)_selectionList).OnTypeSelected -= OzTypeSelectorWithIcon_OnTypeSelected;
            _selectionList.Dispose();
            _selectionList = null;
        }
    }

}
