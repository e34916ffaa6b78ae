/*
 * Collect-in-person delivery method deriving from OzDeliveryMethod; its attributes repeat the base
 * class's display name, description and form header, and its own StartDelivery takes the order and
 * does nothing.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Collect-in-person delivery method, with the data contract name OzDeliveryMethod_CollectInPerson.
    /// </summary>
    [OzA_NiceTypeName("Delivery method")]
    [OzA_Icon("addbutton.svg")]
    [OzA_Description("Edit or add delivery methods")]
    [OzA_FormHeader(DescriptionTitle = "Delivery method", DescriptionLabel = "Enter the delivery method details.")]
	[DataContract(Name = "OzDeliveryMethod_CollectInPerson", Namespace = "Ozeki")]
	public class OzDeliveryMethod_CollectInPerson : OzDeliveryMethod
    {
        public virtual void  StartDelivery(OzOrder order)
        {

        }
    }
}
