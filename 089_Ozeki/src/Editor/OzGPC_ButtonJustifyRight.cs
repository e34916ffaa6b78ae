/*
 * Toolbar image button for right alignment, with a second image path set as its hover picture.
 */
namespace Ozeki.Editor;

public class OzGPC_ButtonJustifyRight : OzGPC_Image
{
	public OzGPC_ButtonJustifyRight()
	: base("HTMLEditorToolbar/Buttons/JustifyRight/justify_right_button.png",
	"JustifyRight")
	{
		this.HoverPath = "HTMLEditorToolbar/Buttons/JustifyRight/justify_right_button_hover.png";
	}

}
