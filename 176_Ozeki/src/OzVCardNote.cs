/*
 * Free-text vCard note, edited through OzGPC_VCardItem and rendered as a NOTE line when it is not
 * blank.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzVCardNote", Namespace = "Ozeki")]
    public class OzVCardNote : OzVCardItem
    {
        [DataMember]
        public string Note
        {
            get;
            set;
        }

        /// <summary>
        /// Note is the item's text for both the text box and Equals.
        /// </summary>
        public override string GetInput()
        {
            return this.Note;
        }

        public override void SetInput(string value)
        {
            this.Note = value;
        }
        /// <summary>
        /// Create GetValue method
        /// </summary>
        /// <returns>VCardの値</returns>
        public override string GetValue()
        {
            if (!IsEmptyField(this.Note))
            {
                // The note text is written as it is, with no escaping or folding of line breaks.
                return @"NOTE:" + Note + OzVCardItem.EndOfLine;
            }

            return string.Empty;
        }
    }

}
