/*
 * Documentation tab content: one full-width image of the Contact ID timeline.
 */
using Ozeki.UI;

namespace Ozeki
{
	public class Page_ContactID_Docs : OzGPC_List
	{
		public Page_ContactID_Docs()
		{
			CSS.Box.Width = "100%";
			// Applies the width set on the line above.
			CSSUpdate();

			var image = new OzGPC_Image("contactid_timeline.jpg");
			base.Add(image, "100%", "auto");
		}
	}
}
