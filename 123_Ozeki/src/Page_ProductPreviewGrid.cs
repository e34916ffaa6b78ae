using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// A grid of product cards, each a link to the product's page. Subclasses say what card and
    /// which link a product gets.
    /// </summary>
    public abstract class Page_ProductPreviewGrid : OzGPC_List
    {
        protected Page_ProductPreviewGrid()
        {
            AddClass("ProductPreviewGrid");
        }

        protected override List<OzHtmlHead> HeadElements()
        {
            var list = base.HeadElements();
            list.Add(new OzHtmlHead_CSS("ProductPreviewGrid.css"));
            return list;
        }

        protected abstract string createProductLinkURL(OzProductInfoOnStoreServer productInfo);

        protected abstract OzGPC createProductCard(OzProductInfoOnStoreServer productInfo);

        /// <summary>
        /// Replaces the cards with one card per product, in the given order.
        /// </summary>
        public void UpdateProductCards(List<OzProductInfoOnStoreServer> productInfos)
        {
            lock (SYNC)
            {
                Clear();
                foreach (var productInfo in productInfos)
                {
                    if (productInfo == null)
                    {
                        continue;
                    }
                    var link = new OzGPC_Hyperlink(createProductLinkURL(productInfo), createProductCard(productInfo), OzTargetPage._self);
                    link.AddClass("ProductSelectorHyperlink");
                    Add(link);
                }
            }
            Refresh();
        }
    }
}
