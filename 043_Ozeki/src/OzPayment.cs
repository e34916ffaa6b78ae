using System;

namespace Ozeki
{
    /// <summary>
    /// A payment asked of a customer for a product, as it is handed to the charging service.
    /// </summary>
    public class OzPayment
    {
        public string CustomerID;
        public string SellerID;
        public string ProductID;
        public string ProductDescription;
        public DateTime DateOfPaymentSent;
        public OzPrice PriceSent;
    }

    /// <summary>
    /// What the charging service answered: the result and the message shown to the customer.
    /// </summary>
    public class OzPaymentChargeResult
    {
        public OzEnum_PaymentResult Result;
        public string StatusMessageForCustomer;
    }

    /// <summary>
    /// A payment to be collected through a payment option: its references and the sum.
    /// </summary>
    public class OzPaymentOrder
    {
        public string ShortReferenceChar40;
        public string LongReferenceChar255;
        public OzPrice Sum;
    }
}
