/*
 * Title-bar image button, hidden on small screens, that only runs the page's toggleFull() script
 * when clicked.
 */
namespace Ozeki
{
	public class OzGPC_FullScreenImage : OzGPC_Image
	{
		public OzGPC_FullScreenImage() : base("FullScreen_top_right.svg")
		{
			base.Class = "TitleBarWithX_Button";
			base.HideIfScreenSmall = true;
			base.JS.Script.InitScript(OzScriptType.OnClick);
			base.JS.Script.OnClick.Function.Custom = "toggleFull();";
			base.JS.Script.OnClick.Function.SendDefault = false;
		}
	}
}
