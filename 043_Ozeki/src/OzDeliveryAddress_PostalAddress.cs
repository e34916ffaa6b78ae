/*
 * Postal delivery address holding a private OzAddress, which DataContractSerializer still
 * serializes through DataMember; unlike the email variant, it derives directly from OzManagedItem,
 * not from OzDeliveryAddress.
 */
namespace Ozeki
{
    using System.Runtime.Serialization;

    [OzA_NiceTypeName("Delivery address")]
    [OzA_Icon("addbutton.svg")]
    [OzA_Description("Please provide your delivery address")]
    [OzA_FormHeader(DescriptionTitle = "Delivery address", DescriptionLabel = "Please provide your address details.")]
    [DataContract(Name = "OzDeliveryAddress_PostalAddress", Namespace = "Ozeki")]
    public class OzDeliveryAddress_PostalAddress:OzManagedItem
    {
        [DataMember]
        private OzAddress PostalAddress { get; set; }
    }
}
