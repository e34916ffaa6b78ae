namespace Ozeki
{
    /// <summary>
    /// A card of a product: its picture, title, short description, version and a button text
    /// (e.g. "Let's take a look") that invites to its page.
    /// </summary>
    public class OzGPC_ProductCard : OzGPC_List
    {
        public OzProduct Product { get; private set; }

        public OzGPC_ProductCard(OzProduct product, string buttonText)
        {
            Product = product;
            AddClass("ProductCard");

            var header = product.ProductHeader;
            if (!string.IsNullOrEmpty(header.ThemeImage))
            {
                var image = new OzGPC_Image(OzEmbeddedResourceManager.CacheBase64ImageDataAsResource(
                    header.NamePlusVersionAsFileName() + "_themeimage.png", header.ThemeImage));
                image.AddClass("productImage");
                Add(image);
            }

            var title = new OzGPC_Label(string.IsNullOrEmpty(header.Title) ? header.Name : header.Title, "22px", true);
            title.AddClass("productNameList");
            Add(title);

            if (!string.IsNullOrEmpty(header.ShortDescription))
            {
                Add(new OzGPC_Label(header.ShortDescription));
            }
            Add(new OzGPC_Label("Version: " + header.Version));

            var button = new OzGPC_Label(buttonText);
            button.AddClass("OzBlueControlButton");
            Add(button);
        }
    }
}
