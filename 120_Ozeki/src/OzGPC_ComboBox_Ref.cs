using System;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// ComboBox that represents an OzManagedItemRef object. Selects the reference. 
    /// </summary>
    /// <typeparam name="T">ManagedItemRef type.</typeparam>
    /// <typeparam name="T2">ManagedItem type.</typeparam>
    public class OzGPC_ComboBox_Ref<T, T2> : OzGPC_ComboBox<T> where T : OzManagedItem_Ref<T2> where T2 : OzManagedItemWithName, new()
    {
        T _value;
        OzGPC_OpenNewForm hyperLink;

        public OzGPC_ComboBox_Ref() : base()
        {
        }

        public OzGPC_ComboBox_Ref(string name) : base(name, null)
        {
        }

        void init()
        {
        }

        /// <summary>
        /// Value setter method, it will call the setValueNow immediately from the current method call.
        /// </summary>
        public override T Value
        {
            get
            {
                return _value;
            }

            set
            {
                // Setting Value rebuilds every option from the reference's item manager and marks
                // the referenced item. value must not be null.
                setValueNow(value);
            }
        }

        private void setValueNow(T value)
        {
            _value = value;
            AddOptionsToCombo(value.ItemManager);
            SelectOption();
        }

        private void AddOptionsToCombo(OzItemManager<T2> itman)
        {
            // Options are cleared first so repeated sets do not pile up entries.
            Options.Clear();
            foreach (var item in itman.Select().Query())
            {
                // Option text is the item's ToString and option value is its ID. SelectOption and
                // TryParse both match on the ID.
                String text = item.ToString();
                String value = item.ID;
                AddOption(new OzGPC_Option(text, value));
            }
        }

        private void SelectOption()
        {
            // A reference with no item leaves every freshly built option unselected.
            if (_value.Item != null)
            {
                foreach (var item in Options)
                {
                    if (item.Value == _value.Item.ID)
                    {
                        item.IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Selects the referenced item whose ID matches the posted value.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="sender"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public override bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            // Value must already be set. On a match Value.Item is changed in place, so to is the
            // same object as Value. An unknown ID returns false, sets to to null and leaves
            // Value.Item as it was.
            foreach (var item in Value.ItemManager.Select().Query())
            {
                if (item.ID == from)
                {
                    Value.Item = item;
                    to = Value;
                    return true;
                }
            }
            to = null;
            return false;
        }

        protected override void SelectValue(OzGPC_Option option)
        {
            // Value.Item becomes null when the option's Object is not a T2 and no item has the option's ID.
            Value.Item = option.Object as T2 ?? Value.ItemManager[option.Value];
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            base.IndexB(r);
        }

        private void HyperlinkDispose()
        {
            if (hyperLink == null) return;
            hyperLink.Dispose();
            hyperLink = null;
        }
    }
}
