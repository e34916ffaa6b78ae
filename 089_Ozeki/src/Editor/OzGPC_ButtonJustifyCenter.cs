/*
 * Toolbar button for centred text: an OzGPC_Image built from its picture and the label
 * "JustifyCenter", with a separate hover picture.
 */
namespace Ozeki.Editor
{
    public class OzGPC_ButtonJustifyCenter : OzGPC_Image
    {

        public OzGPC_ButtonJustifyCenter() : base("HTMLEditorToolbar/Buttons/JustifyCenter/justify_center_button.png", "JustifyCenter")
        {
            HoverPath = "HTMLEditorToolbar/Buttons/JustifyCenter/justify_center_button_hover.png";
        }
    }
}
