using System;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Lists the items of a manager that are of the given type; the value is the chosen item's
    /// ID. typeSelector, when given, is the selector used to add new items of the type.
    /// </summary>
    public class OzGPC_ComboBoxByType : OzGPC_ComboBox
    {
        private readonly OzItemManager _manager;
        private readonly Type _type;

        public Type TypeSelector { get; private set; }

        public OzGPC_ComboBoxByType(string name, OzItemManager manager, Type type, Type typeSelector = null) : base(name, null)
        {
            _manager = manager;
            _type = type;
            TypeSelector = typeSelector;
            fill();
        }

        private void fill()
        {
            Clear();
            if (_manager == null)
                return;
            foreach (OzManagedItem item in _manager.GetItems().Where(x => x != null && (_type == null || _type.IsInstanceOfType(x))))
                AddOption(new OzGPC_Option(item.ToString(), item.ID, item.ID, item.ID == Value));
            if (SelectedIndex < 0 && Options.Count > 0)
                SetSelectedOption(0);
        }

        /// <summary>
        /// Selects the item with this ID.
        /// </summary>
        protected override void SetSelected(string value)
        {
            Value = value;
        }

        /// <summary>
        /// The form's property takes the chosen item itself (the properties the combo boxes stand
        /// for are of the item's type: a database, e-mail or SMS connection ...).
        /// </summary>
        public override bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            to = _manager?.GetItems().FirstOrDefault(x => x != null && x.ID == from);
            return to != null || base.TryParse(request, sender, from, out to);
        }

        public override void SetValue(object value)
        {
            base.SetValue(value is OzManagedItem item ? item.ID : value);
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            string selected = Value;
            fill();
            if (selected != null)
                Value = selected;
            base.IndexB(r);
        }
    }
}
