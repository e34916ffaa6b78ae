/*
 * Base managed item for delivery addresses; it declares no members, only display attributes and
 * the data contract name OzDeliveryAddress.
 */
namespace Ozeki
{
    using System.Runtime.Serialization;

    [OzA_NiceTypeName("Delivery address")]
    [OzA_Icon("addbutton.svg")]
    [OzA_Description("Please provide your delivery address")]
    [OzA_FormHeader(DescriptionTitle = "Delivery address", DescriptionLabel = "Please provide your address details.")]
    [DataContract(Name = "OzDeliveryAddress", Namespace = "Ozeki")]
    public class OzDeliveryAddress:OzManagedItem
    {
    }
}
