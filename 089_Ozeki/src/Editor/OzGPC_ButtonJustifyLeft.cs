/*
 * Toolbar button for left alignment: an OzGPC_Image built from its picture and the label
 * "JustifyLeft", with a separate hover picture.
 */
namespace Ozeki.Editor
{
    public class OzGPC_ButtonJustifyLeft : OzGPC_Image
    {
        public OzGPC_ButtonJustifyLeft() : base("HTMLEditorToolbar/Buttons/JustifyLeft/justify_left_button.png", "JustifyLeft")
        {
            HoverPath = "HTMLEditorToolbar/Buttons/JustifyLeft/justify_left_button_hover.png";
        }
    }
}
