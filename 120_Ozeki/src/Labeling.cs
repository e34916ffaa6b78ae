namespace Ozeki
{
    /// <summary>
    /// The product's names, logos and links as the user sees them. The product settings fill it
    /// at start-up; a white label may replace the brand and product names (the *Labeled values).
    /// </summary>
    public static class Labeling
    {
        public static string ProductName = "Ozeki";
        public static string ProductSlogen = string.Empty;
        public static string ProductVersion = string.Empty;
        public static string ProductGuid = string.Empty;
        public static string ProductDomain = string.Empty;
        public static string ProductDownloadPage = string.Empty;
        public static string ProductEmail = string.Empty;
        public static string ProductWebsite = string.Empty;
        public static string ProductLogo = string.Empty;
        public static string ServiceName = "Ozeki";
        public static string CompanyName = string.Empty;
        public static string OzekiLogo = string.Empty;
        public static string CubeLogo = "OzekiLogo_top_menu.svg";
        public static string CubeLogo2D = "OzekiLogo_top_menu.svg";

        /// <summary>
        /// White-label brand name; empty means the default brand.
        /// </summary>
        public static string BrandNameLabeled = string.Empty;

        /// <summary>
        /// White-label product name; empty means ProductName.
        /// </summary>
        public static string ProductNameLabeled = string.Empty;

        public static string BrandName
        {
            get { return string.IsNullOrEmpty(BrandNameLabeled) ? "Ozeki" : BrandNameLabeled; }
        }

        public static string ProductTitle
        {
            get { return string.IsNullOrEmpty(ProductNameLabeled) ? ProductName : ProductNameLabeled; }
        }

        public static string ProductTitleWithVersion
        {
            get { return string.IsNullOrEmpty(ProductVersion) ? ProductTitle : ProductTitle + " " + ProductVersion; }
        }
    }
}
