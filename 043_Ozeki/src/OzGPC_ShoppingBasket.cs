/*
 * Lists the extras of the basket's product as clickable items; clicking one toggles its selection
 * and adds it to or removes it from the basket, which raises the basket's change event.
 */
using System.Linq;



namespace Ozeki
{
    public class OzGPC_ShoppingBasket : OzGPC_List
    {
        private OzShoppingBasket _basket;
       
        public OzGPC_ShoppingBasket(OzShoppingBasket basket) : base()
        {
            _basket = basket;
    
            setup();
            addBasketItems();
        }

        private void setup()
        {
            Orientation = OzListItemType.Vertical;
            ItemDistance = "8px";
        }

        private void addBasketItems()
        {
            foreach (OzProductVariant extra in _basket.Product.Extras.ToList())
            {
                Add(createGpcExtra(extra));
            }
        }

        private OzGPC createGpcExtra(OzProductVariant extra)
        {
            OzGPC_ShoppingBasketExtra gpc = new OzGPC_ShoppingBasketExtra(extra);
            // The OnClick script is initialized before JS_OnClick is attached to the item's
            // OnClick event.
            gpc.JS.Script.InitScript(OzScriptType.OnClick);
            gpc.JS.OnClick += JS_OnClick;
            return gpc;
        }

        private void JS_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            OzGPC_ShoppingBasketExtra extra = (sender as OzGPC_ShoppingBasketExtra);
            // The item's current state decides the direction: selected items are cleared and
            // removed, the others set and added.
            if (extra.Selected)
            {
                extra.Selected = false;
                _basket.RemoveExtra(extra.ProductExtra);
                return;
            }
            extra.Selected = true;
            _basket.AddExtra(extra.ProductExtra);
        }
    }
}
