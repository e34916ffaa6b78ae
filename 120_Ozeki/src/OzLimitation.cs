using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// One limit of a license, known by its short code (e.g. "C" for the connection count). Its
    /// value comes from the license's activation code; without one the default value applies.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzLimitation", Namespace = "Ozeki")]
    public abstract class OzLimitation : OzManagedItem
    {
        [DataMember]
        public string ShortCode { get; protected set; }

        [DataMember]
        public string Value { get; protected set; }

        public abstract string DefaultValue { get; }

        public virtual string FullName
        {
            get { return ShortCode; }
        }

        public void SetValue(string value)
        {
            Value = value;
        }

        /// <summary>
        /// The value set, or the default value when none is.
        /// </summary>
        public string GetValue()
        {
            return string.IsNullOrEmpty(Value) ? DefaultValue : Value;
        }

        public override string ToString()
        {
            return FullName + ": " + GetValue();
        }
    }
}
