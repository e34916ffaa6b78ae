using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// A grid of product cards, each a link to the product's page. Subclasses say what card and
    /// which link a product gets.
    /// </summary>
    public abstract class Page_ProductPreviewGrid : OzGPC_List
    {
        /// <summary>
        /// The cards are sent again on their own: sending the page again runs its Index, where
        /// Page_ProductCards fetches the product list, whose arrival updates the cards.
        /// </summary>
        private readonly OzGPC_List _cards = new OzGPC_List();

        protected Page_ProductPreviewGrid()
        {
            AddClass("ProductPreviewGrid");
            Add(_cards);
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
                _cards.Clear();
                foreach (var productInfo in productInfos)
                {
                    if (productInfo == null)
                    {
                        continue;
                    }
                    var link = new OzGPC_Hyperlink(createProductLinkURL(productInfo), createProductCard(productInfo), OzTargetPage._self);
                    link.AddClass("ProductSelectorHyperlink");
                    _cards.Add(link);
                }
            }
            _cards.Refresh();
        }
    }
}
