/*
 * Page layout that puts a single given component in one container stretched to the full width,
 * with overflow hidden on the outer list.
 */
namespace Ozeki
{
    public class NG_Layout_SingleWindow : NG_Layout
    {

        public NG_Layout_SingleWindow(OzGPC content)
            : base()
        {
            CSS.Box.Overflow = BoxOverflow.Hidden;
            CSSUpdate();
            OzGPC_Container container = new OzGPC_Container();
            container.Content = content;
            container.CSS.Box.Width = "100%";
            container.CSS.Box.MaxWidth = "100%";
            container.CSS.Box.Display = BoxDisplay.Inline_Block;
            container.CSSUpdate();

            AddItems(container);

        }
    }
}
