/*
 * Pay-now panel for a shopping basket, built as a vertical list of a header, the basket's total
 * price, an immediate-delivery note, a buy-now button and a secure-transaction label. The page
 * subscribes to the basket's OnBasketChanged event and puts a freshly computed price into the
 * price container on each change. Dispose removes that subscription before disposing the list.
 */
namespace Ozeki
{
    using System;
   

    public class OzGPC_PagePayNow : OzGPC_List
    {

        public const string PageName_Purchase = "Purchase";
        public const string ProductID = "Purchase";


        private OzShoppingBasket _basket;
        private OzGPC_Container _priceContainer;
        

        public override void Dispose()
        {
            // Checked once without the lock for the common case and again inside it, so two
            // concurrent Dispose calls unsubscribe only once.
            if (IsDisposed)
            {
                return;
            }
            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }
                // Unsubscribing stops the basket from calling updatePrice on a disposed page and
                // from keeping a reference to it.
                _basket.OnBasketChanged -= _basket_OnBasketChanged;
                base.Dispose();
            }
        }
        private OzGPC createSecureTransactionLabel()
        {
            OzGPC_List gpc_list = new OzGPC_List();
            gpc_list.Orientation = OzListItemType.Horizontal;
            gpc_list.ItemDistance = "10px";

            // Horizontal row: a 12px lock icon, the label, then a pop-up description.
            OzGPC_Image lockimg = new OzGPC_Image("/securelock.png");
            lockimg.CSS.Box.Width = "12px";
            lockimg.CSS.Box.MarginLeft = "3px";
            lockimg.CSSUpdate();

            gpc_list.Add(lockimg);

            OzGPC_Label seclabel = new OzGPC_Label("Secure transaction");

            seclabel.CSS.Color.ColorStr = "#007185";
            seclabel.CSSUpdate();

            gpc_list.Add(seclabel);

            OzGPC_PopUpDesc p = new OzGPC_PopUpDesc("<b>Your transaction is secure</b><BR>We work hard to protect your security and privacy. Our payment security system encrypts your information during transmission. We don’t share your credit card details with third-party sellers, and we don’t sell your information to others.");
            gpc_list.Add(p);

            return gpc_list;
        }

        public OzGPC_PagePayNow(OzShoppingBasket basket) : base()
        {
            setup();
            // The basket must be stored before createPrice runs, because updatePrice reads it; the
            // order of the Add calls sets the order of the list items.
            _basket = basket;
            _basket.OnBasketChanged += _basket_OnBasketChanged;
            Add(createPurchaseHeader());
            Add(createPrice());
            Add(createImmediateDeliveryLabel());
            Add(createPayButton(_basket));
            Add(createSecureTransactionLabel());
        }

     

        private void setup()
        {
            Orientation = OzListItemType.Vertical;
            ItemDistance = "8px";
            CSS.Box.PaddingRight = "10px";
            CSSUpdate();
        }

        private void _basket_OnBasketChanged(object sender, EventArgs e)
        {
            updatePrice();
        }

        private OzGPC createPayButton(OzShoppingBasket basket)
        {
            return new OzGPC_PurchaseButton_BuyNow(basket);
        }

        private OzGPC createImmediateDeliveryLabel()
        {
            OzGPC l= new OzGPC_Label("Immediate delivery.");
            l.CSS.Color.ColorStr = "#007600";
            l.CSS.Text.FontWeight = OzFontWeight.x600;
            l.CSS.Text.FontSize = "16px";
            l.CSS.Box.MarginTop = "12px";
            l.CSS.Box.MarginBottom = "12px";
            l.CSSUpdate();
            return l;
        }

        private OzGPC createPrice()
        {
            // The container is created once and kept, so later basket changes replace only its
            // content.
            _priceContainer = new OzGPC_Container();
            updatePrice();
            return _priceContainer;
        }

        private void updatePrice()
        {
            // Builds a new price label from the basket's selected variant and extras, then
            // refreshes the container.
            OzGPC gpc = _basket.getTotalPrice();
            _priceContainer.Content = gpc;
            _priceContainer.Refresh();

        }

        private OzGPC createPurchaseHeader()
        {
            return new OzGPC_SectionTitle("Pay here");
        }

    }
}
