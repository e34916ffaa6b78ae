/*
 * Structured vCard name whose five parts are edited on the form and rendered as the N line; the
 * same object also feeds the FN line through OzVCardFormattedName.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzVCardName", Namespace = "Ozeki")]
    public class OzVCardName : OzVCardItem
    {
        /// <summary>
        /// Form Order puts Prefix first, then Family, Middle, Given and Suffix, which differs from
        /// the part order in the N line.
        /// </summary>
        [DataMember]
        [OzA_Form("FamilyName", Label = "Family name", GroupBox = "Full name", TabPage = "General", Order = 1)]
        public string Family
        {
            get;
            set;
        }

        [DataMember]
        [OzA_Form("GivenName", Label = "Given name", GroupBox = "Full name", TabPage = "General", Order = 3)]
        public string Given
        {
            get;
            set;
        }

        [DataMember]
        [OzA_Form("MiddleName", Label = "Middle name", GroupBox = "Full name", TabPage = "General", Order = 2)]
        public string Middle
        {
            get;
            set;
        }

        [DataMember]
        [OzA_Form("PrefixName", Label = "Prefix", GroupBox = "Full name", TabPage = "General", Order = 0)]
        public string Prefix
        {
            get;
            set;
        }

        [DataMember]
        [OzA_Form("SuffixName", Label = "Suffix", GroupBox = "Full name", TabPage = "General", Order = 4)]
        public string Suffix
        {
            get;
            set;
        }

        public override string GetValue()
        {
            string splitChar = ";";
            string output = string.Empty;
            // Parts are joined as Family;Given;Middle;Prefix;Suffix, and null parts add nothing:
            // Family "B" and Given "A" give "N:B;A;;;".
            output += this.Family + splitChar;
            output += this.Given + splitChar;
            output += this.Middle + splitChar;
            output += this.Prefix + splitChar;
            output += this.Suffix;

            // Output equals ";;;;" only when every part is null or empty. Whitespace-only parts
            // are not trimmed, so they still produce an N line.
            if (output != @";;;;")
            {
                return @"N:" + output + OzVCardItem.EndOfLine;
            }
            
            return string.Empty;
        }
    }

}
