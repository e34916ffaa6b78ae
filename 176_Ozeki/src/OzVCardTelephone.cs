/*
 * Telephone vCard item. Number is edited as text, and NumberType and PlaceType become TYPE
 * parameters whose spelling differs per vCard version.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzVCardTelephone", Namespace = "Ozeki")]
    public class OzVCardTelephone : OzVCardItem
    {
        /// <summary>
        /// Nice names supply the TYPE words, and GetValue changes their case per version.
        /// </summary>
        public enum TelNumberType
        {
            [OzA_NiceTypeName("Voice")]
            Voice,
            [OzA_NiceTypeName("Fax")]
            Fax,
            [OzA_NiceTypeName("Cell")]
            Cell
        };

        public enum TelPlaceType
        {
            [OzA_NiceTypeName("Home")]
            Home,
            [OzA_NiceTypeName("Work")]
            Work
        };

        /// <summary>
        /// Set by the business card constructor rather than on the form.
        /// </summary>
        [DataMember]
        public TelNumberType NumberType
        {
            get;
            set;
        }

        [DataMember]
        public TelPlaceType PlaceType
        {
            get;
            set;
        }

        [DataMember]
        [OzA_Form("Number", Label = "Number", GroupBox = "Availability", TabPage = "General")]
        public virtual string Number
        {
            get;
            set;
        }


        /// <summary>
        /// Number is the item's text for both the text box and Equals.
        /// </summary>
        public override string GetInput()
        {
            return this.Number;
        }

        public override void SetInput(string value)
        {
            this.Number = value;
        }

        /// <summary>
        /// create GetValue method
        /// </summary>
        /// <returns>VCardの値</returns>
        public override string GetValue()
        {
            // A blank or whitespace-only number writes no line, whatever the types are.
            if(IsEmptyField(this.Number))
            {
                return string.Empty;
            }

            string NumberTypeStr = OzA_NiceTypeName.Get(this.NumberType);
            string PlaceTypeStr = OzA_NiceTypeName.Get(this.PlaceType);

            // For Voice at Work with number "+1", version 2.1 gives "TEL;VOICE;WORK:+1", 3.0 gives
            // "TEL;TYPE=VOICE,WORK:+1" and 4.0 gives "TEL;TYPE=voice,work:+1", each ending in
            // CRLF.
            switch (this.Version)
            {
                case OzVCardItem.VCardVersion.x2_1:
                    return @"TEL;" + NumberTypeStr.ToUpper() + ";" + PlaceTypeStr.ToUpper() + ":" + Number + OzVCardItem.EndOfLine;
                case OzVCardItem.VCardVersion.x3_0:
                    return @"TEL;TYPE=" + NumberTypeStr.ToUpper() + "," + PlaceTypeStr.ToUpper() + ":" + Number + OzVCardItem.EndOfLine;
                case OzVCardItem.VCardVersion.x4_0:
                    return @"TEL;TYPE=" + NumberTypeStr.ToLower() + "," + PlaceTypeStr.ToLower() + ":" + Number + OzVCardItem.EndOfLine;
                // A byte value outside the three named versions writes no line.
                default:
                    return string.Empty;
            }
        }
    }

}
