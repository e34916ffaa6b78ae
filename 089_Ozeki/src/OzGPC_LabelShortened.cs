/*
 * A label that shows at most a set number of characters of its text, cutting off the rest and
 * adding an ellipsis.
 */
namespace Ozeki
{

    public class OzGPC_LabelShortened : OzGPC_Label
    {
        public OzGPC_LabelShortened()
        {

        }

        public OzGPC_LabelShortened(object text) : this(text.ToString(), 30)
        {

        }

        public OzGPC_LabelShortened(string text) : this(text, 30)
        {

        }

        public OzGPC_LabelShortened(string text, int length)
        {
            // With length 5, "Hello world" becomes "Hello..."; text at or under the limit is shown
            // unchanged.
            if (text.Length > length)
            {
                Text = text.Substring(0, length) + "...";
            }
            else
            {
                Text = text;
            }
        }
    }
}
