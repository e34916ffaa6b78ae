/*
 * Toolbar button for full justification: an OzGPC_Image built from its picture and the label
 * "JustifyFull", with a separate hover picture.
 */
namespace Ozeki.Editor
{
    public class OzGPC_ButtonJustifyFull : OzGPC_Image
    {
        public OzGPC_ButtonJustifyFull() : base("HTMLEditorToolbar/Buttons/JustifyFull/justify_full_button.png", "JustifyFull")
        {
            HoverPath = "HTMLEditorToolbar/Buttons/JustifyFull/justify_full_button_hover.png";
        }
    }
}
