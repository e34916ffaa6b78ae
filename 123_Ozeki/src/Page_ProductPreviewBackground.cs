/*
 * A full-size container with a fixed background colour that holds a single Page_ProductCards grid.
 */
namespace Ozeki
{
    public class Page_ProductPreviewBackground : OzGPC_List
    {
        public Page_ProductPreviewBackground()
        {
            CSS.Box.Width = "100%";
            CSS.Box.Height = "100%";
            CSS.Background.ColorStr = "#184754";
            CSSUpdate();

            Add<Page_ProductCards>(new Page_ProductCards());
        }
    }
}
