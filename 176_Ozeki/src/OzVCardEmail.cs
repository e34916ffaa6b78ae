/*
 * Email vCard item: Address is the text edited by OzGPC_VCardItem, and Type picks the line's TYPE
 * parameter.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzVCardEmail", Namespace = "Ozeki")]
    public class OzVCardEmail : OzVCardItem
    {
        public enum EmailType
        {
            /// <summary>
            /// Other has an empty nice name, which GetValue uses to choose the untyped form.
            /// </summary>
            [OzA_NiceTypeName("")]
            Other,
            [OzA_NiceTypeName("Home")]
            Home,
            [OzA_NiceTypeName("Work")]
            Work,
        }

        [DataMember]
        public EmailType Type
        {
            get;
            set;
        }

        [DataMember]
        public string Address
        {
            get;
            set;
        }

        /// <summary>
        /// create GetValue method
        /// </summary>
        /// <returns>vCard data</returns>
        public override string GetValue()
        {
            if (IsEmptyField(Address))
            {
                return string.Empty;
            }

            // Home becomes "EMAIL;HOME:addr", while the empty name of Other gives "EMAIL:addr". A
            // blank or whitespace-only address yields no line at all.
            string TypeString = OzA_NiceTypeName.Get(Type).ToUpper();

            if (TypeString == string.Empty)
            {
                return @"EMAIL:" + Address + OzVCardItem.EndOfLine;
            }

            return @"EMAIL;" + TypeString + ":" + Address + OzVCardItem.EndOfLine;
        }

        /// <summary>
        /// Address is the item's text for both Equals and the text box.
        /// </summary>
        public override string GetInput()
        {
            return this.Address;
        }

        public override void SetInput(string value)
        {
            this.Address = value;
        }
    }

}
