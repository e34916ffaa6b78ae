using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Ozeki
{
    /// <summary>
    /// A drop-down list choosing a value of type T. Each option carries its object; the browser
    /// sends back the value text of the chosen option.
    /// </summary>
    [OzA_Model(typeof(OzGPC_ComboBox_Model), "ComboBox")]
    public class OzGPC_ComboBox<T> : OzGPC_Input<T>
    {
        public const string NULL_OPTION_ID = "nulloption";

        protected T _value;
        private string _nullOption;

        public new OzGPC_ComboBox_Model Model => base.Model as OzGPC_ComboBox_Model;

        public OzGPC_ComboBox() : this("", null)
        {
        }

        public OzGPC_ComboBox(string name) : this(name, null)
        {
        }

        /// <summary>
        /// nullOption, when given, is the text of an empty first choice standing for default(T).
        /// </summary>
        public OzGPC_ComboBox(string name, string nullOption) : this(name, nullOption, null)
        {
        }

        public OzGPC_ComboBox(string name, string nullOption, IEnumerable<T> options) : this(name, nullOption, options?.ToList())
        {
        }

        public OzGPC_ComboBox(string name, string nullOption, List<T> options)
        {
            _nullOption = nullOption;
            Class = "ComboBox";
            JS.Script.InitScript(OzScriptType.OnChange, "clientAction(this.id, 'ca=OnChange&value=' + encodeURIComponent(this.value) + '&selectedIndex=' + this.selectedIndex);");
            InitCombo(name, nullOption, options);
        }

        private Func<string, string> _valueToLabel;

        /// <summary>
        /// Sets the name and fills the options: the given ones, or those FillOptions finds.
        /// valueToLabel, when given, makes the label of an option from its value text.
        /// </summary>
        protected virtual void InitCombo(string name, string nulloptionValue, IEnumerable<T> options, Func<string, string> valueToLabel = null)
        {
            Name = name;
            _valueToLabel = valueToLabel;
            if (options != null)
            {
                AddNullOption();
                AddOption(options);
                SetSelectedIndexAndValue();
                return;
            }
            FillOptions();
        }

        public virtual List<OzGPC_Option> Options
        {
            get { return Model?.Options ?? new List<OzGPC_Option>(); }
            protected set { if (Model != null) Model.Options = value ?? new List<OzGPC_Option>(); }
        }

        public override T Value
        {
            get { return _value; }
            set
            {
                _value = setValue(value);
                foreach (OzGPC_Option option in Options.ToArray())
                    option.IsSelected = option.Object != null ? Equals(option.Object, _value) : (_value == null ? option.Value == NULL_OPTION_ID : Equals(option.Value, _value));
            }
        }

        /// <summary>
        /// The value the combo box takes when it is set; a subclass maps a stored value onto the
        /// value of one of its options here.
        /// </summary>
        protected virtual T setValue(T value)
        {
            return value;
        }

        /// <summary>
        /// The index of the selected option, or -1.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                List<OzGPC_Option> options = Options;
                lock (options)
                    return options.FindIndex(x => x.IsSelected);
            }
            set { SetSelectedOption(value); }
        }

        public OzGPC_Option SelectedOption
        {
            get
            {
                List<OzGPC_Option> options = Options;
                lock (options)
                    return options.FirstOrDefault(x => x.IsSelected);
            }
        }

        /// <summary>
        /// Fills the options when the combo box is made; subclasses that know their values
        /// override it.
        /// </summary>
        protected virtual void FillOptions(Expression<Func<T, bool>> filter = null)
        {
        }

        /// <summary>
        /// Adds an option for each value, with its text as label and value.
        /// </summary>
        protected virtual void AddOption(IEnumerable<T> options)
        {
            if (options == null)
                return;
            foreach (T item in options)
                AddOption(item);
        }

        /// <summary>
        /// Adds an option for each value, after the options already there.
        /// </summary>
        public void AddOptions(IEnumerable<T> options)
        {
            AddOption(options);
        }

        /// <summary>
        /// Adds an option for one value.
        /// </summary>
        /// <summary>
        /// The value an option of the item sends back.
        /// </summary>
        protected virtual string ConvertValueToString(T item)
        {
            return ToHtmlString(item);
        }

        public OzGPC_Option AddOption(T item)
        {
            string value = ConvertValueToString(item);
            string text = _valueToLabel != null ? _valueToLabel(value) : (item == null ? "" : item.ToString());
            return AddOption(new OzGPC_Option(text, value, item, Equals(item, _value)));
        }

        public virtual OzGPC_Option AddOption(string option)
        {
            var gpc = new OzGPC_Option(option, option);
            if (option is T t)
                gpc.Object = t;
            AddOption(gpc);
            return gpc;
        }

        /// <summary>
        /// Adds an option with a text and the value sent back for it.
        /// </summary>
        public OzGPC_Option AddOption(string text, string value)
        {
            var gpc = new OzGPC_Option(text, value);
            if (value is T t)
                gpc.Object = t;
            return AddOption(gpc);
        }

        public OzGPC_Option AddOption(OzGPC_Option option)
        {
            if (option == null)
                return null;
            List<OzGPC_Option> options = Options;
            lock (options)
                options.Add(option);
            return option;
        }

        public void InsertOption(OzGPC_Option option, int index)
        {
            if (option == null)
                return;
            List<OzGPC_Option> options = Options;
            lock (options)
                options.Insert(Math.Max(0, Math.Min(index, options.Count)), option);
        }

        /// <summary>
        /// Adds the empty first choice when the combo box has one.
        /// </summary>
        public void AddNullOption()
        {
            if (_nullOption == null)
                return;
            InsertOption(new OzGPC_Option(_nullOption, NULL_OPTION_ID, false), 0);
        }

        /// <summary>
        /// Removes and disposes every option.
        /// </summary>
        public void Clear()
        {
            List<OzGPC_Option> options = Options;
            lock (options)
            {
                foreach (OzGPC_Option option in options)
                    option.Dispose();
                options.Clear();
            }
        }

        /// <summary>
        /// The text of the empty first choice, or null when there is none; AddNullOption adds it.
        /// </summary>
        public string NullOptionName
        {
            get { return _nullOption; }
            set { _nullOption = value; }
        }

        /// <summary>
        /// Selects the option with this value text.
        /// </summary>
        protected virtual void SetSelected(string value)
        {
            int index;
            List<OzGPC_Option> options = Options;
            lock (options)
                index = options.FindIndex(x => x.Value == value);
            if (index >= 0)
                SetSelectedOption(index);
        }

        /// <summary>
        /// Selects the option with this value text and sends the combo box again.
        /// </summary>
        public void SetComboValue(string value)
        {
            SetSelected(value);
            Refresh();
        }

        /// <summary>
        /// Whether an option sends back this value text.
        /// </summary>
        public bool ContainsOptionValue(string value)
        {
            List<OzGPC_Option> options = Options;
            lock (options)
                return options.Exists(x => x.Value == value);
        }

        /// <summary>
        /// Selects the option of this index in the browsers showing the combo box too, without
        /// sending the combo box again.
        /// </summary>
        public void SetSelectedOptionOnClientSide(int index)
        {
            ExecuteInAllBrowsers("var c=document.getElementById(" + System.Text.Json.JsonSerializer.Serialize(ID) + ");if(c){c.selectedIndex=" + index + ";}");
        }

        /// <summary>
        /// Selects the option and takes its value. A subclass whose value setter selects the
        /// option of the value again (as the item manager combo does) only marks it then.
        /// </summary>
        public void SetSelectedOption(int index)
        {
            List<OzGPC_Option> options = Options;
            OzGPC_Option selected = null;
            lock (options)
            {
                for (int i = 0; i < options.Count; i++)
                {
                    options[i].IsSelected = i == index;
                    if (i == index)
                        selected = options[i];
                }
            }
            if (selected == null || _selectingValue)
                return;
            _selectingValue = true;
            try
            {
                SelectValue(selected);
            }
            finally
            {
                _selectingValue = false;
            }
        }

        private bool _selectingValue;

        /// <summary>
        /// Takes the value of the chosen option.
        /// </summary>
        protected virtual void SelectValue(OzGPC_Option option)
        {
            if (option == null || option.Value == NULL_OPTION_ID)
            {
                Value = default(T);
                return;
            }
            if (option.Object is T t)
            {
                Value = t;
                return;
            }
            if (TryParse(null, this, option.Value, out object parsed) && parsed is T p)
                Value = p;
        }

        /// <summary>
        /// Marks the option of the current value selected, or the first option when none is.
        /// </summary>
        protected virtual void SetSelectedIndexAndValue()
        {
            Value = _value;
            if (SelectedIndex < 0 && Options.Count > 0)
                SetSelectedOption(0);
        }

        public override void SetValue(object value)
        {
            if (value is T t)
            {
                Value = t;
                return;
            }
            base.SetValue(value);
        }

        /// <summary>
        /// Maps the value text the browser sent to the object of the matching option.
        /// </summary>
        public override bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            OzGPC_Option option;
            List<OzGPC_Option> options = Options;
            lock (options)
                option = options.FirstOrDefault(x => x.Value == from);
            if (option != null)
            {
                if (option.Value == NULL_OPTION_ID)
                {
                    to = default(T);
                    return true;
                }
                if (option.Object is T)
                {
                    to = option.Object;
                    return true;
                }
            }
            return base.TryParse(request, sender, from, out to);
        }

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            if (request?.RequestParamList != null && request.RequestParamList.TryGetValue("value", out string value))
            {
                OzGPC_Option option;
                List<OzGPC_Option> options = Options;
                lock (options)
                    option = options.FirstOrDefault(x => x.Value == value);
                if (option != null)
                {
                    lock (options)
                        foreach (OzGPC_Option o in options)
                            o.IsSelected = o == option;
                    SelectValue(option);
                    CallOnInputValueChange(new OzAjaxUpdateArgs(request));
                }
            }
            base.OnClientActionReceived(request);
        }

        /// <summary>
        /// Releases what a subclass holds when the combo box is disposed.
        /// </summary>
        protected virtual void DisposeNow()
        {
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;
            lock (SYNC)
            {
                if (IsDisposed)
                    return;
                DisposeNow();
                base.Dispose();
            }
        }

        public override string ToString()
        {
            return SelectedOption?.Text ?? base.ToString();
        }
    }
}
