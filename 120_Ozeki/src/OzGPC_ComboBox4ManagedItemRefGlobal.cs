using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Chooses the item a global reference (OzManagedItem_RefGlobal) points to, among the items
    /// of the reference's default manager. The value is the reference with its ID set to the
    /// chosen item.
    /// </summary>
    public class OzGPC_ComboBox4ManagedItemRefGlobal : OzGPC_ComboBox<OzManagedItem_RefGlobalNonGeneric>
    {
        public OzGPC_ComboBox4ManagedItemRefGlobal() : base("", null)
        {
        }

        public override void SetValue(object value)
        {
            var reference = value as OzManagedItem_RefGlobalNonGeneric;
            _value = reference;
            fillFrom(reference);
        }

        private void fillFrom(OzManagedItem_RefGlobalNonGeneric reference)
        {
            Clear();
            OzItemManager manager = reference?.ItemManagerNonGeneric();
            if (manager == null)
                return;
            foreach (OzManagedItem item in manager.GetItems().ToList())
                AddOption(new OzGPC_Option(item.ToString(), item.ID, item, item.ID == reference.ID));
            if (SelectedIndex < 0 && Options.Count > 0)
                Options[0].IsSelected = true;
        }

        public override OzManagedItem_RefGlobalNonGeneric Value
        {
            get { return _value; }
            set { SetValue(value); }
        }

        protected override void SelectValue(OzGPC_Option option)
        {
            if (_value != null && option != null && option.Value != NULL_OPTION_ID)
                _value.ID = option.Value;
        }

        /// <summary>
        /// The ID sent by the browser is set on the reference.
        /// </summary>
        public override bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            if (_value != null && !string.IsNullOrEmpty(from))
                _value.ID = from;
            to = _value;
            return _value != null;
        }
    }
}
