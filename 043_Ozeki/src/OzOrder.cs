/*
 * Serializable store order record. Every member is a data-contract member that also appears as a
 * list column and a form field. The members cover seller and buyer, the ordered variant, lifecycle
 * dates, delivery and billing details, and the order state.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Store order")]
    [OzA_Icon("User_top_menu.svg")]
    [DataContract(Name = "OzOrder", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionTitle = "My order", DescriptionLabel = "Check your order details. These details include the selected product, the quantity and the price.")]
    public class OzOrder : OzManagedItem
    {
        /// <summary>
        /// Seller and buyer are plain strings edited in text boxes.
        /// </summary>
        [DataMember]
        [OzA_List("Seller")]
        [OzA_Form("Seller", Type=typeof(OzGPC_TextBox))]
        public string SellerAccountEmail;
        [DataMember]
        [OzA_List("Buyer")]
        [OzA_Form("Buyer", Type = typeof(OzGPC_TextBox))]
        public string BuyerAccountEmail;
        /// <summary>
        /// This holds one OzProductVariant, so an order refers to a single variant, shown in the
        /// list column labelled "Product".
        /// </summary>
        [DataMember]
        [OzA_List("Product")]
        [OzA_Form("Product", Type = typeof(OzGPC_TextBox))]
        public OzProductVariant BasketItem;
        /// <summary>
        /// Date members are non-nullable DateTime values, so an unset date holds DateTime.MinValue
        /// rather than null.
        /// </summary>
        [DataMember]
        [OzA_List("Create date")]
        [OzA_Form("CreateDate", Type = typeof(OzGPC_DateTimePicker))]
        public DateTime DateOrderCreated { get; set; }
        /// <summary>
        /// The form attribute's first argument here is "PaymentDeadline", not the property name.
        /// </summary>
        [DataMember]
        [OzA_List("Payment deadLine")]
        [OzA_Form("PaymentDeadline", Type = typeof(OzGPC_DateTimePicker))]
        public DateTime DatePaymentDeadline { get; set; }
        [DataMember]     
        [OzA_List("Payment date")]
        [OzA_Form("PaymentDate", Type = typeof(OzGPC_DateTimePicker))]
        public DateTime DatePaymentCompleted { get; set; }      
        [DataMember]
        [OzA_List("Shipment deadline")]
        [OzA_Form("ShipmentDeadLine", Type = typeof(OzGPC_DateTimePicker))]
        public DateTime DateShipmentDeadLine { get; set; }

        [DataMember]       
        [OzA_List("Shipment date")]
        [OzA_Form("ShipmentCompletedDate", Type = typeof(OzGPC_DateTimePicker))]
        public DateTime DateShipmentCompleted { get; set; }
        [DataMember]
        [OzA_List("Delivery deadline")]
        [OzA_Form("DeliveryDeadLine", Type = typeof(OzGPC_DateTimePicker))]
        public DateTime DateDeliveryDeadLine { get; set; }
        [DataMember]
        [OzA_List("Delivery date")]
        [OzA_Form("DeliveryCompletedDate", Type = typeof(OzGPC_DateTimePicker))]
        public DateTime DateDeliveryCompleted { get; set; }      
        [DataMember]      
        [OzA_List("Close date")]
        [OzA_Form("CloseDate", Type = typeof(OzGPC_DateTimePicker))]
        public DateTime DateOrderClosed { get; set; }
        /// <summary>
        /// The delivery address and both delivery methods give no explicit form control type,
        /// unlike the text boxes and date pickers above.
        /// </summary>
        [DataMember]
        [OzA_List("Delivery address")]
        [OzA_Form("DeliveryAddress")]
        public OzDeliveryAddress DeliveryAddress { get; set; }
        [DataMember]
        [OzA_List("Delivery method")]
        [OzA_Form("DeliveryMethod")]
        public OzDeliveryMethod DeliveryMethod { get; set; }
        /// <summary>
        /// The billing address is an OzAddress, while the invoice's delivery address uses
        /// OzDeliveryAddress.
        /// </summary>
        [DataMember]
        [OzA_List("Billing address")]
        [OzA_Form("BillingAddress")]
        public OzAddress InvoiceAddress { get; set; }
        [DataMember]       
        [OzA_List("Bill Delivery method")]
        [OzA_Form("BillDeliveryMethod")]
        public OzDeliveryMethod InvoiceDeliveryMethod { get; set; }
        [DataMember]    
        [OzA_List("BillDelivery address")]
        [OzA_Form("BillDeliveryAddress")]
        public OzDeliveryAddress InvoiceDeliveryAddress { get; set; }
        /// <summary>
        /// The state is edited through an enum combo box over OzOrderState values.
        /// </summary>
        [DataMember]
        [OzA_List("State")]
        [OzA_Form("State", Type = typeof(OzGPC_ComboBox_Enum<OzOrderState>) )]
        public OzOrderState OrderState { get; set; }
    }
}
