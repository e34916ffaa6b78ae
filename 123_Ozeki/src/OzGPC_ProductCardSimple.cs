namespace Ozeki
{
    /// <summary>
    /// A small card of a product a store lists: its picture, title (subclasses add badges after
    /// it), short description, store and version.
    /// </summary>
    public class OzGPC_ProductCardSimple : OzGPC_List
    {
        public OzProductInfoOnStoreServer ProductInfo { get; private set; }

        public OzGPC_ProductCardSimple(OzProductInfoOnStoreServer productInfo)
        {
            ProductInfo = productInfo;
            AddClass("ProductCard");

            if (!string.IsNullOrEmpty(productInfo.ThemeImage))
            {
                var image = new OzGPC_Image(OzEmbeddedResourceManager.CacheBase64ImageDataAsResource(
                    CyneTraStrings.ToFileName(productInfo.NamePlusVersion) + "_themeimage.png", productInfo.ThemeImage));
                image.AddClass("productImage");
                Add(image);
            }

            var title = new OzGPC_List();
            title.Orientation = OzListItemType.Horizontal;
            title.ItemDistance = "10px;";
            title.AddClass("productNameList");
            title.Add(new OzGPC_Label(string.IsNullOrEmpty(productInfo.Title) ? productInfo.Name : productInfo.Title, "22px", true));
            AppendToTitle(title);
            Add(title);

            if (!string.IsNullOrEmpty(productInfo.ShortDesc))
            {
                Add(new OzGPC_Label(productInfo.ShortDesc));
            }
            if (!string.IsNullOrEmpty(productInfo.StoreName))
            {
                Add(new OzGPC_Label("Store: " + productInfo.StoreName));
            }
            Add(new OzGPC_Label("Version: " + productInfo.Version));
        }

        /// <summary>
        /// Called once while the title row is built.
        /// </summary>
        protected virtual void AppendToTitle(OzGPC_List hList)
        {
        }
    }
}
