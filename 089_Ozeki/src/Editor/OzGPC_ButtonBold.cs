/*
 * Bold toolbar button: an OzGPC_Image built from the bold picture and the label "Bold", with a
 * separate hover picture.
 */
namespace Ozeki.Editor
{
    public class OzGPC_ButtonBold : OzGPC_Image
    {

        public OzGPC_ButtonBold() : base("HTMLEditorToolbar/Buttons/Bold/bold_button.png", "Bold")
        {
            HoverPath = "HTMLEditorToolbar/Buttons/Bold/bold_button_hover.png";
        }
    }
}
