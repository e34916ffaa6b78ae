using System.Runtime.Serialization;

namespace Ozeki
{
    // The payment option kinds the type selector lists. None collects a payment here: no payment
    // gateway is in the tree, so each fails as the base option does.

    [OzA_NiceTypeName("PayPal")]
    [DataContract(Name = "OzPaymentOption_PayPal", Namespace = "Ozeki")]
    public class OzPaymentOption_PayPal : OzPaymentOption { }

    [OzA_NiceTypeName("Wire transfer")]
    [DataContract(Name = "OzPaymentOption_WireTransfer", Namespace = "Ozeki")]
    public class OzPaymentOption_WireTransfer : OzPaymentOption { }

    [OzA_NiceTypeName("Western Union")]
    [DataContract(Name = "OzPaymentOption_WesternUnion", Namespace = "Ozeki")]
    public class OzPaymentOption_WesternUnion : OzPaymentOption { }

    [OzA_NiceTypeName("MoneyGram")]
    [DataContract(Name = "OzPaymentOption_MoneyGram", Namespace = "Ozeki")]
    public class OzPaymentOption_MoneyGram : OzPaymentOption { }

    [OzA_NiceTypeName("Pay at point of delivery")]
    [DataContract(Name = "OzPaymentOption_PayAtPointOfDelivery", Namespace = "Ozeki")]
    public class OzPaymentOption_PayAtPointOfDelivery : OzPaymentOption { }

    /// <summary>
    /// The payment options the seller offers, stored.
    /// </summary>
    public class OzPaymentOptionManager : OzItemManager<OzPaymentOption>
    {
        private static readonly object _sync = new object();
        private static OzPaymentOptionManager _instance;

        public static OzPaymentOptionManager Instance
        {
            get
            {
                if (_instance != null) return _instance;
                lock (_sync)
                {
                    if (_instance == null)
                    {
                        var m = new OzPaymentOptionManager();
                        m.MakePersistent("AppData", "Sales", "PaymentOptions", "PO_");
                        _instance = m;
                    }
                    return _instance;
                }
            }
        }
    }
}
