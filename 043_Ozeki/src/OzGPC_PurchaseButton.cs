/*
 * Base purchase button, styled with the orange control-button classes and a 240px width.
 */
namespace Ozeki
{
    public class OzGPC_PurchaseButton : OzGPC_Button
    {
        public OzGPC_PurchaseButton():base()
        {
            Class = "OzOrangeControlButton OzControlButton";
            CSS.Box.Width = "240px";
            CSSUpdate();
        }
    }
}
