/*
 * Text box control that edits one vCard item through the item's GetInput and SetInput text, and
 * returns the same item object after parsing.
 */
namespace Ozeki
{
    public class OzGPC_VCardItem : OzGPC_TextBox
    {
        public OzVCardItem Item { get; private set; }

        public OzGPC_VCardItem() : base()
        {}

        public override void SetValue(object value)
        {
            if (value is OzVCardItem)
            {
                this.Item = value as OzVCardItem;
                this.Value = Item.GetInput();
            }
        }

        /// <summary>
        /// Writes the text into the item received by SetValue and hands that object back; if no
        /// item was set first, parsing fails with null.
        /// </summary>
        public override bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            if (this.Item != null)
            {
                Item.SetInput(from);
                to = Item;
                return true;
            }
            to = null;
            return false;
        }
    }
}
