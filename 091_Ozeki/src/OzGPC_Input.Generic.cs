using System;
using System.ComponentModel;
using System.Globalization;

namespace Ozeki
{
    /// <summary>
    /// An input holding a value of type T. The value is written into the element as text by
    /// ToHtmlString and read back from the browser by TryParse.
    /// </summary>
    [OzA_Model(typeof(OzGPC_Input_Model), "Input")]
    public class OzGPC_Input<T> : OzGPC_Input, IInput<T>
    {
        private T _value;

        /// <summary>
        /// Raised when the browser changed the value.
        /// </summary>
        public event EventHandler<OzAjaxUpdateArgs_WithItemT<T>> OnInputValueChanged;

        public virtual string Name
        {
            get { return Model?.Name; }
            set { if (Model != null) Model.Name = value; }
        }

        public virtual T Value
        {
            get { return _value; }
            set
            {
                _value = value;
                if (Model != null)
                    Model.Value = value == null ? "" : ToHtmlString(value);
            }
        }

        /// <summary>
        /// The text of a value as the element shows it.
        /// </summary>
        public virtual string ToHtmlString(T value)
        {
            if (value == null)
                return "";
            if (value is IFormattable formattable)
                return formattable.ToString(null, CultureInfo.InvariantCulture);
            return value.ToString();
        }

        /// <summary>
        /// Sets the value from an object of T or one convertible to it.
        /// </summary>
        public virtual void SetValue(object value)
        {
            if (value == null)
            {
                Value = default(T);
                return;
            }
            if (value is T t)
            {
                Value = t;
                return;
            }
            if (TryParse(null, this, value.ToString(), out object parsed) && parsed is T p)
                Value = p;
        }

        /// <summary>
        /// Converts the text sent by the browser to T.
        /// </summary>
        public virtual bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            to = null;
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                if (type == typeof(string))
                {
                    to = from;
                    return true;
                }
                if (string.IsNullOrEmpty(from))
                {
                    to = default(T);
                    return !type.IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null;
                }
                if (type.IsEnum)
                {
                    to = Enum.Parse(type, from, true);
                    return true;
                }
                TypeConverter converter = TypeDescriptor.GetConverter(type);
                if (converter.CanConvertFrom(typeof(string)))
                {
                    to = converter.ConvertFromString(null, CultureInfo.InvariantCulture, from);
                    return true;
                }
                to = Convert.ChangeType(from, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch
            {
                to = null;
                return false;
            }
        }

        /// <summary>
        /// Raises OnInputValueChanged with the current value.
        /// </summary>
        protected virtual void CallOnInputValueChange(OzAjaxUpdateArgs args)
        {
            OnInputValueChanged?.Invoke(this, new OzAjaxUpdateArgs_WithItemT<T>(args, Value));
        }

        public override string ToString()
        {
            return Value == null ? "" : Value.ToString();
        }
    }
}
