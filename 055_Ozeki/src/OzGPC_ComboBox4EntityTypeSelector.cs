/*
 * Offers a combo box that lists the types registered with a type selector, each shown by its nice
 * name and carrying the Type itself. On input changes and on SetValue calls, the control's Value
 * is taken from the selected index through setValueSelectedIndex, not from any argument.
 */
using Ozeki.Ext.Business;
using System;
using System.Collections.Generic;
namespace Ozeki
{
    public class OzGPC_ComboBox4EntityTypeSelector : OzGPC_ComboBox<Type>
    {
        private List<Type> _TypeList;

        #region Construction

        public OzGPC_ComboBox4EntityTypeSelector(OzTypeSelector typeselector)
        {
            _TypeList = typeselector.RegisteredTypeList;
            // The options mirror _TypeList position for position, so an option index can be used
            // directly as an index into _TypeList.
            foreach (Type type in _TypeList)
            {
                string name = OzA_NiceTypeName.GetName(type);
                OzGPC_Option opt = new OzGPC_Option(name, name);
                opt.Object = type;
                this.AddOption(opt);
            }
        }

        public OzGPC_ComboBox4EntityTypeSelector(OzTypeSelector typeselector, Type selected)
            : this(typeselector)
        {
            // A type that is not in the list gives index -1; base.SetValue is called directly
            // because the override would ignore the argument.
            this.SetSelectedIndex(selected);
            base.SetValue(selected);
        }

        #endregion

        /// <exclude/>
        protected override void CallOnInputValueChange(OzAjaxUpdateArgs e)
        {
            this.setValueSelectedIndex();
            base.CallOnInputValueChange(e);
        }

        public override void SetValue(object value)
        {
            // The argument is ignored; Value follows the current selection.
            this.setValueSelectedIndex();
        }

        /// <exclude/>
        private void setValueSelectedIndex()
        {
            // An index of -1 or one out of range leaves Value unchanged; for a list of 3 types,
            // only indexes 0 to 2 update it.
            if (_TypeList.Count > 0 && this.SelectedIndex >= 0 && this.SelectedIndex < _TypeList.Count)
                base.Value = _TypeList[this.SelectedIndex];
        }

        public override bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            // Reads nothing from the request and reports success, since Value is already kept
            // current by the selection.
            to = this.Value;
            return true;
        }

        public override void Dispose()
        {
            if (this.IsDisposed)
                return;

            lock (SYNC)
            {
                if (this.IsDisposed)
                    return;

                if (_TypeList != null)
                {
                    _TypeList.Clear();
                    _TypeList = null;
                }
                
                base.Dispose();
            }
        }

        /// <summary>
        /// Set selected index by a value.
        /// </summary>
        /// <param name="type"></param>
        public void SetSelectedIndex(Type type)
        {
            this.SelectedIndex = _TypeList.IndexOf(type);
        }
    }//OzGPC_ComboBox4EntityTypeSelector
}
