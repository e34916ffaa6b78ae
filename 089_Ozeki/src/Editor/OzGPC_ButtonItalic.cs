/*
 * Italic toolbar button: an OzGPC_Image built from the italic picture and the label "Italic", with
 * a separate hover picture.
 */
namespace Ozeki.Editor
{
    public class OzGPC_ButtonItalic : OzGPC_Image
    {

        public OzGPC_ButtonItalic() : base("HTMLEditorToolbar/Buttons/Italic/italic_button.png", "Italic")
        {
            HoverPath = "HTMLEditorToolbar/Buttons/Italic/italic_button_hover.png";
        }
    }
}
