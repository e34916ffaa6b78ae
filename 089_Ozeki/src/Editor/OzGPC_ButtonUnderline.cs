/*
 * Toolbar image button for underline, with a second image path set as its hover picture.
 */
namespace Ozeki.Editor;

public class OzGPC_ButtonUnderline : OzGPC_Image
{
    public OzGPC_ButtonUnderline()
    : base("HTMLEditorToolbar/Buttons/Underline/underline_button.png",
    "Underline")
    {
        this.HoverPath = "HTMLEditorToolbar/Buttons/Underline/underline_button_hover.png";
    }

}
