// Stand-in for the payment gateway the sales part (043) charges through, which is not in the
// tree: it charges nothing and answers every payment as rejected (unpaid).
namespace Ozeki
{
    public class OzPaymentCharginService : IOzPaymentCharginService
    {
        public void Charge(OzPayment payment, OzPaymentOption paymentMethod, out OzPaymentChargeResult paymentResult)
        {
            paymentResult = new OzPaymentChargeResult();
            paymentResult.Result = OzEnum_PaymentResult.Rejected;
            paymentResult.StatusMessageForCustomer = "The payment was not made: no payment service is available.";
        }
    }
}
