/*
 * Describes API parameters for display and data-contract serialization; the derived form carries a
 * property's name and its current value on a concrete object.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract]
    public class OzApi_ParamDescription
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public bool Mandatory { get; set; }
        [DataMember]
        public string ExampleValue { get; set; }
        [DataMember]
        public bool XmlValueParam { get; set; }
        /// <summary>
        /// For example, Name to, Mandatory true and Description Recipient give "to [M] Recipient".
        /// </summary>
        public override string ToString()
        {
            string text = this.Name;
            if (this.Mandatory)
            {
                text += " [M]";
            }
            if (this.Description != "")
            {
                text = text + " " + this.Description;
            }
            return text;
        }
    }

    public class OzApi_ParamDescriptionOfObject : OzApi_ParamDescription
    {
        public string PropertyName { get; set; }
        public object PropertyValue { get; set; }

        /// <summary>
        /// Shows "PropertyName: value", for example "Text: hello"; a null value gives just the
        /// property name.
        /// </summary>
        public override string ToString()
        {
            string text = PropertyName;
            if (PropertyValue != null && PropertyValue != (object)"")
            {
                text = text + ": " + PropertyValue.ToString();
            }
            return text;

        }
    }
}
