/*
 * Base managed item for delivery methods. StartDelivery receives the order and does nothing by
 * default; the Email and DownloadAndInstall subclasses override it.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Delivery method")]
    [OzA_Icon("addbutton.svg")]
    [OzA_Description("Edit or add delivery methods")]
    [OzA_FormHeader(DescriptionTitle = "Delivery method", DescriptionLabel = "Enter the delivery method details.")]
	[DataContract(Name = "OzDeliveryMethod", Namespace = "Ozeki")]
	public class OzDeliveryMethod:OzManagedItem
    {
        public virtual void  StartDelivery(OzOrder order)
        {

        }
    }
}
