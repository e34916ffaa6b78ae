/*
 * A named item that redeclares Name with attributes for its SQL column, form field, list column,
 * validation and ascending sort. This makes the name visible and editable. The getter and setter
 * go through the virtual GetName and SetName, so subclasses can change how the name is stored
 * while keeping these attributes.
 */
#region

using System.Runtime.Serialization;
using System.Xml.Serialization;

#endregion

namespace Ozeki
{
    [System.Serializable]
    [OzA_SQLTable("OzManagedItemWithVisibleName")]
    [DataContract(Name = "OzManagedItemWithVisibleName", Namespace = "Ozeki")]
    public class OzManagedItemWithVisibleName : OzManagedItemWithName
    {
        /// <summary>
        /// XmlIgnore leaves the name out of XML serialization, while DataMember keeps it in the
        /// data contract.
        /// </summary>
        [OzA_SQLColumn("name")]
        [XmlIgnore]
        [DataMember]
        [OzA_ComboOption]
        [OzA_NiceTypeName("Name")]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("Name", Type = typeof(OzGPC_TextBox), TabPage = "General", GroupBox = "Identification",
            Order = -1000)]
        [OzA_List("Name", Order = -1000)]
        [OzA_Order(Direction = OzOrderDirection.Ascending)]
        public override string Name
        {
            get => GetName();
            set => SetName(value);
        }

        /// <summary>
        /// base.Name is the OzManagedItemWithName property, so storage ends up there unless a
        /// subclass overrides this.
        /// </summary>
        protected virtual void SetName(string name)
        {
            base.Name = name;
        }

        protected virtual string GetName()
        {
            return base.Name;
        }

        public OzManagedItemWithVisibleName()
        {
        }

        /// <summary>
        /// Assigning Name calls the virtual SetName, so a subclass override runs before that
        /// subclass's constructor body.
        /// </summary>
        public OzManagedItemWithVisibleName(string name)
        {
            Name = name;
        }

        public override string ToString()
        {
            // A null name prints as an empty string instead of throwing.
            if (Name == null)
            {
                return string.Empty;
            }

            return Name.ToString();
        }
    }
}
