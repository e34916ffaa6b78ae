/*
 * Derives the vCard FN line from a name object, joining the non-blank parts in display order
 * Prefix, Given, Middle, Family, Suffix.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzVCardFormattedName", Namespace = "Ozeki")]
    public class OzVCardFormattedName : OzVCardItem
    {
        /// <summary>
        /// In the business card this is the same object as FullName, set by the FullName setter.
        /// </summary>
        [DataMember]
        public OzVCardName Name
        {
            get;
            set;
        }

        public override string GetValue()
        {
            if (this.Name != null)
            {
                // Parts before Family keep a trailing space, so Prefix "Dr", Given "A", Family "B"
                // and Suffix "Jr" give "FN:Dr A B, Jr". With Family blank the result is "Dr A Jr".
                string sep = @" ";
                string output = string.Empty;

                if (!IsEmptyField(this.Name.Prefix))
                { 
                    output += this.Name.Prefix + sep; 
                }

                if (!IsEmptyField(this.Name.Given))
                {
                    output += this.Name.Given + sep; 
                }
                    
                if (!IsEmptyField(this.Name.Middle))
                { 
                    output += this.Name.Middle + sep; 
                }

                if (!IsEmptyField(this.Name.Family))
                { 
                    // Family is followed by ", " only when a suffix follows.
                    output += this.Name.Family + (IsEmptyField(this.Name.Suffix) ? string.Empty : @", "); 
                }

                if (!IsEmptyField(this.Name.Suffix))
                { 
                    output += this.Name.Suffix; 
                }

                // A null name or all-blank parts return an empty string, so no FN line is written.
                if (output != string.Empty)
                {
                    return @"FN:" + output + OzVCardItem.EndOfLine;
                }
            }
            
            return string.Empty; 
        }
    }

}
