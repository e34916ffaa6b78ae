/*
 * Product card for an item for sale. It replaces the store area with an indented price label and
 * shows no version, extra title content or card body, with "Buy Now" as the button text.
 */
namespace Ozeki
{
    public class OzGPC_PurchaseCard : OzGPC_ProductCardSimple
    {
        private OzProductInfoForSale ProductInfoForSale;

        protected override OzGPC createProductStore()
        {
            OzGPC priceInfo = new OzGPC_PriceLabel(ProductInfoForSale.PriceLabel + ":", ProductInfoForSale.PriceCurrency, ProductInfoForSale.PriceValue, ProductInfoForSale.PriceUnit, null);

            priceInfo.CSS.Box.MarginLeft = "20px";
            priceInfo.CSSUpdate();

            return priceInfo;
        }

        protected override OzGPC createProductVersion()
        {
            return null;
        }

        protected override string ButtonText()
        {
            return "Buy Now";
        }

        protected override void AppendToTitle(OzGPC_List hList)
        {
            
        }

        public OzGPC_PurchaseCard(OzProductInfoForSale productInfo) : base(productInfo) {

            // The field is set before Init, so createProductStore can read the product info if
            // Init calls it.
            this.ProductInfoForSale = productInfo;


            this.CSS.Box.Height = "380px";
            this.CSSUpdate();

            Init();            
        }

        protected override void ConstructCard()
        {

        }
    }
}
