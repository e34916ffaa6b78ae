using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// One selectable option or add-on of a product, filled from the key-value details by
    /// OzProductInfoForSale.
    /// </summary>
    [OzA_NiceTypeName("Product variant",ShortName ="Variant")]
    [DataContract(Name = "OzProductVariant", Namespace = "Ozeki")]
    public class OzProductVariant
    {
        /// <summary>
        /// Title of the variant.
        /// </summary>
        [DataMember]
        public string Title;
        [DataMember]
        /// <summary>
        /// Description of the variant.
        /// </summary>
        public string Description;
        [DataMember]
        /// <summary>
        /// Label of  the price of the variant.
        /// </summary>
        public string PriceLabel;
        [DataMember]
        /// <summary>
        /// The currency of the price of the variant.
        /// </summary>
        public string PriceCurrency;
        [DataMember]
        /// <summary>
        /// The price of the variant.
        /// </summary>
        public double PriceValue;
        [DataMember]
        /// <summary>
        /// The unit of the price of the variant.
        /// Eg:The price per: day,month,year, etc...
        /// </summary>
        public string PriceUnit;
        /// <summary>
        /// This field is only stored and serialized here; the shown code does not read it.
        /// </summary>
        [DataMember]
        /// <summary>
        /// The information about the charge.It can have two values:"Plus" and "Once".
        /// </summary>
        public string ChargeInfo;
    }
}
