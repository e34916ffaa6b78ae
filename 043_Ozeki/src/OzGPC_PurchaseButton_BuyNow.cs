/*
 * Purchase button that charges the basket's selected variant when clicked. MakePayment builds an
 * OzPayment and charges it through the business-sales charging service, using the first payment
 * option. CallOnClick then shows the returned customer message as an alert in every browser.
 */
using System;
using System.Linq;

namespace Ozeki
{
    public class OzGPC_PurchaseButton_BuyNow : OzGPC_PurchaseButton
    {
        private OzShoppingBasket _basket;
        public OzGPC_PurchaseButton_BuyNow(OzShoppingBasket productVariant) : base()
        {
            _basket = productVariant;
            Label = "Buy now";
        }

        public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
        {
            string messageForCustomer;
            // A rejected charge shows the message under the 'Error' title, and any other result
            // uses 'Information'. Both paths return the base click result.
            if (!MakePayment(out messageForCustomer)) { ExecuteInAllBrowsers("alert('"+ jsEscape(messageForCustomer) + "', 'Error');"); return base.CallOnClick(e); }
            ExecuteInAllBrowsers("alert('" + jsEscape(messageForCustomer) + "', 'Information');");
            return base.CallOnClick(e);
        }

        private static string jsEscape(string s)
        {
            if (s == null) return "";
            // Backslashes are escaped first, so the backslashes added later for quotes and line
            // breaks are not doubled. For example, it's becomes it\'s.
            return s.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        private bool MakePayment(out string messageForCustomer)
        {
            OzPayment p = new OzPayment();
            p.CustomerID = "customer@shop.example";
            p.SellerID = "info@seller.example";
            p.ProductID = "Ozeki_Chat_Service";           
            p.ProductDescription = _basket.SelectedVariant.Description;
            p.DateOfPaymentSent = OzDateTime.Now;
            p.PriceSent = new OzPrice(_basket.SelectedVariant.PriceCurrency, _basket.PriceValue());
            var cs = OzFeatureBusinessSales.Instance.ChargingService;
            // First throws if the manager returns no payment option.
            var pm = OzPaymentOptionManager.Instance.Select().First();
            OzPaymentChargeResult r;
            cs.Charge(p, pm,out r);
            messageForCustomer = r.StatusMessageForCustomer;
            if (r.Result == OzEnum_PaymentResult.Rejected) return false;
            return true;         
        }
    }
}
