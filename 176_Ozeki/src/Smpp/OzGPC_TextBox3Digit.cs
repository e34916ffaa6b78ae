/*
 * A text box narrowed to 40 pixels for short entries.
 */
namespace Ozeki.Smpp
{
    public class OzGPC_TextBox3Digit : OzGPC_TextBox
    {
        public OzGPC_TextBox3Digit()
            : base()
        {
            CSS.Box.Width = "40px";
            CSSUpdate();
        }
    }
}
