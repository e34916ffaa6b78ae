/*
 * Product offered for sale, filled from a flat string dictionary. Parse copies the main fields and
 * price, then parseVariants and parseVariant read the numbered Variant and Extra entries into the
 * two lists. Prices that fail to parse become 10000.
 */
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Available product",ShortName ="Product")]
    [DataContract(Name = "OzProductInfoForSale", Namespace = "Ozeki")]
    [OzA_ListHeader(RowClickBehaviour = OzEnum_RowClickBehaviour.Form, AddButtonVisible = OzVisibility.Visible)]
    public class OzProductInfoForSale : OzProductInfoOnStoreServer
    {
        [DataMember]
        /// <summary>
        /// An title for the price eg: final price.This time it is only one price abailable.
        /// </summary>
        public string PriceLabel;
        [DataMember]
        /// <summary>
        /// The currency of the price.
        /// </summary>
        public string PriceCurrency;
        [DataMember]
        /// <summary>
        /// The amount of the price.
        /// </summary>
        public double PriceValue;
        [DataMember]
        /// <summary>
        /// The unit of the price.It can be per day, per year, per installation etc.
        /// </summary>
        public string PriceUnit;
        [DataMember]
        /// <summary>
        /// The page where the product can be bought.
        /// </summary>
        public string PurchasePageURL;
        [DataMember]
        /// <summary>
        /// A URL of a web site where more detailed information exists.
        /// </summary>
        public string DetailsPageURL;

        [DataMember]
        public List<OzProductVariant> Variants;
        [DataMember]
        public List<OzProductVariant> Extras;

        /// <summary>
        /// Both lists start empty so that Parse can append to them, and Product is set to true for
        /// every instance.
        /// </summary>
        public OzProductInfoForSale()
        {
            Variants = new List<OzProductVariant>();
            Extras = new List<OzProductVariant>();
            Product = true;
        }

        /// <summary>
        /// This uses the dictionary indexer, so a missing required key throws KeyNotFoundException.
        /// Entries are appended to Variants and Extras without clearing them first, so parsing
        /// twice duplicates them.
        /// </summary>
        public void Parse(Dictionary<string, string> productDetails)
        {
            ThemeImage = productDetails["ThemeImage"];
            Title = productDetails["Title"];
            ShortDesc = productDetails["ShortDesc"];         
            PurchasePageURL = productDetails["PurchasePageURL"];
            PriceLabel = productDetails["PriceLabel"];
            PriceCurrency = productDetails["PriceCurrency"];
            // The parse uses the invariant culture with NumberStyles.Any, so "12.50" gives 12.5
            // whatever the server culture. Text that cannot be parsed leaves 10000.
            if (!double.TryParse(productDetails["PriceValue"], NumberStyles.Any, CultureInfo.InvariantCulture, out PriceValue))
            {
                PriceValue = 10000;
            }

            PriceUnit = productDetails["PriceUnit"];
            DetailsPageURL = productDetails["DetailsPageURL"];
            parseVariants("Variant", productDetails, Variants);
            parseVariants("Extra", productDetails, Extras);
        }

        private void parseVariants(string prefix, Dictionary<string, string> productDetails, List<OzProductVariant> targetList)
        {
            // A missing or non-integer Count key adds no entries, and a count of zero or less runs
            // no iterations.
            if (!productDetails.ContainsKey(prefix + "Count")) return;
            int count;
            if (!int.TryParse(productDetails[prefix + "Count"], out count)) return;
            // Numbering starts at 1, so a VariantCount of "2" reads the keys starting Variant1_
            // and Variant2_.
            for (int i = 1; i < count + 1; i++)
            {
                parseVariant(prefix, i, productDetails, targetList);
            }
        }

        private void parseVariant(string prefix, int x, Dictionary<string, string> productDetails, List<OzProductVariant> targetList)
        {
            // Keys are built from the prefix, the number and an underscore, for example
            // Extra3_Title. Each listed field must be present, or the indexer throws.
            var firstPart = prefix + x.ToString() + "_";
            OzProductVariant variant = new OzProductVariant();
            variant.Title = productDetails[firstPart + "Title"];
            variant.Description = productDetails[firstPart + "Description"];
            variant.PriceLabel = productDetails[firstPart + "PriceLabel"];
            variant.PriceCurrency = productDetails[firstPart + "PriceCurrency"];
            double priceValue;
            // This uses the same invariant parse and 10000 fallback as the main price.
            if (!double.TryParse(productDetails[firstPart + "PriceValue"], NumberStyles.Any, CultureInfo.InvariantCulture, out priceValue))
            {
                priceValue = 10000;
            }
            variant.PriceValue = priceValue;
            variant.PriceUnit = productDetails[firstPart + "PriceUnit"];
            variant.ChargeInfo = productDetails[firstPart + "ChargeInfo"];
            // Variants are added in their numbered order.
            targetList.Add(variant);
        }

    }
}
