/*
 * Base payment option whose virtual methods return defaults: zero-setting price and a failed
 * collection. Subclasses override these to supply real behaviour.
 */
using Ozeki.OzA_AForm_adds;
using Ozeki.OzA_AList_adds;
using Ozeki.OzA_AbstractList_adds;
using Ozeki.OzA_AbstractForm_adds;

using System.Runtime.Serialization; 

namespace Ozeki
{
    [OzA_NiceTypeName("Payment option")]
    [OzA_Icon("addbutton.svg")]
    [OzA_Description("Edit or add payment methods")]
    [DataContract(Name = "OzPaymentOption", Namespace = "Ozeki")] 
    [OzA_FormHeader(DescriptionTitle = "Payment option", DescriptionLabel = "Check your order details. These details include the selected product, the quantity and the price.")]
    public class OzPaymentOption : OzManagedItem { 

        /// <summary>
        /// Ignores its argument and returns a freshly constructed OzPrice. Subclasses decide how a
        /// fee relates to the total.
        /// </summary>
        public virtual OzPrice GetPaymentPrice(OzPrice totalPriceOfProductAndDelivery) {
            return new OzPrice();
        }

        /// <summary>
        /// The default always fails and reports that no method was selected, so an unselected or
        /// unoverridden option cannot collect payment.
        /// </summary>
        public virtual OzTaskExecutionResult CollectPayment(OzPaymentOrder paymentOrder, out string errorMessage) {
            errorMessage = "Payment method not selected";
            return OzTaskExecutionResult.Failed;
        }
    }
}
