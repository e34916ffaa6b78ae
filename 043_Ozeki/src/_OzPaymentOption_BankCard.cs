/*
 * Declares the bank card payment option as an attribute-only subclass of OzPaymentOption. It also
 * declares a type selector that offers the registered payment option types sorted by their short
 * display name.
 */
using Ozeki.OzA_AForm_adds;
using Ozeki.OzA_AList_adds;
using Ozeki.OzA_AbstractList_adds;
using Ozeki.OzA_AbstractForm_adds;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization; 

namespace Ozeki
{
    [OzA_NiceTypeName("Card")]
    [OzA_Icon("addbutton.svg")]
    [OzA_Description("Edit or add payment methods")]
    [DataContract(Name = "OzPaymentOption_BankCard", Namespace = "Ozeki")] 
    [OzA_FormHeader(
     DescriptionTitle = "Payment option",
     DescriptionLabel = "Check your order details. These details include the selected product, the quantity and the price.")]
    public class OzPaymentOption_BankCard : OzPaymentOption {
    }

    [OzA_NiceTypeName("Users and Applications")]
    [OzA_FormHeader(DescriptionLabel = "Please select the application you wish to install.")]
    public class OzGPC_TypeSelector_PaymentOption : OzTypeSelector_Reg<OzPaymentOption>
    {

        /// <summary>
        /// OrderBy sorts by NiceTypeNameShort, read through OzEntityDescription for each type, and
        /// keeps the original order for equal names. It returns a new list and leaves the input
        /// list unchanged.
        /// </summary>
        public override List<System.Type> OrderTypeList(List<System.Type> typeList)
        {
            return typeList.OrderBy(x => OzEntityDescription.Create(x).NiceTypeNameShort).ToList();
        }
        /// <summary>
        /// Registers six concrete payment option types. Adding a new option type to the selector
        /// means adding another call here.
        /// </summary>
        protected override void RegisterChildTypes()
        {
            RegisterChildEntityType(typeof(OzPaymentOption_BankCard));
            RegisterChildEntityType(typeof(OzPaymentOption_PayPal));
            RegisterChildEntityType(typeof(OzPaymentOption_WireTransfer));
            RegisterChildEntityType(typeof(OzPaymentOption_WesternUnion));
            RegisterChildEntityType(typeof(OzPaymentOption_MoneyGram));
            RegisterChildEntityType(typeof(OzPaymentOption_PayAtPointOfDelivery));

            // The base registration runs after the six types above.
            base.RegisterChildTypes();
        } 
    }
}
