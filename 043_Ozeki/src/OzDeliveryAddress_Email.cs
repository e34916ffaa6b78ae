/*
 * Email delivery address deriving from OzDeliveryAddress; its private EmailAddress property is
 * still serialized, because DataContractSerializer includes private members marked with
 * DataMember.
 */
namespace Ozeki
{
    using System.Runtime.Serialization;

    [OzA_NiceTypeName("Email address")]
    [OzA_Icon("addbutton.svg")]

    [OzA_Description("Please provide your email address for delivery")]
    [OzA_FormHeader(DescriptionTitle = "Delivery address", DescriptionLabel = "Please provide your address details.")]
    [DataContract(Name = "OzDeliveryAddress_Email", Namespace = "Ozeki")]
    public class OzDeliveryAddress_Email : OzDeliveryAddress
    {
        [DataMember]
        private string EmailAddress { get; set; }
    }
}
