/*
 * Abstract vCard field. Each subclass renders its own CRLF-terminated line through GetValue, or an
 * empty string when there is nothing to write, and may expose one editable text through GetInput
 * and SetInput.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzVCardItem", Namespace = "Ozeki")]
    public abstract class OzVCardItem
    {
        /// <summary>
        /// Byte enum in which x2_1 is value 0, so a new item defaults to version 2.1.
        /// </summary>
        public enum VCardVersion : byte
        {
            [OzA_NiceTypeName("2.1")]
            x2_1,
            [OzA_NiceTypeName("3.0")]
            x3_0,
            [OzA_NiceTypeName("4.0")]
            x4_0
        }

        protected const string EndOfLine = "\r\n";
        public const string BeginField = @"BEGIN:VCARD" + "\r\n";
        public const string EndField = @"END:VCARD";

        [DataMember]
        public VCardVersion Version { get; set; }
        
        public abstract string GetValue();

        public virtual string GetInput()
        {
            return string.Empty;
        }

        /// <summary>
        /// The default ignores the text, so items that don't override it can't be edited through
        /// OzGPC_VCardItem.
        /// </summary>
        public virtual void SetInput(string value)
        {
            return;    
        }

        protected bool IsEmptyField(string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// Equality compares only the GetInput text. Items of different kinds with equal text count
        /// as equal, and so do any two items that don't override GetInput.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is OzVCardItem)
            {
                OzVCardItem another = obj as OzVCardItem;
                return string.Equals(this.GetInput(), another.GetInput());
            }

            return false;
        }

        public override string ToString()
        {
            return this.GetValue();
        }
    }

}
