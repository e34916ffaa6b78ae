/*
 * Email delivery method with its own display name and form header; its StartDelivery override
 * accepts the order and performs no work.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Email")]
    [OzA_Icon("addbutton.svg")]
    [OzA_Description("Edit or add delivery methods")]
    [OzA_FormHeader(DescriptionTitle = "Email delivery", DescriptionLabel = "This delivery method allows you to receive the product in email.")]
    [DataContract(Name = "OzDeliveryMethod_Email", Namespace = "Ozeki")]
    public class OzDeliveryMethod_Email : OzDeliveryMethod
    {
        public override void StartDelivery(OzOrder order)
        {

        }
    }
}
