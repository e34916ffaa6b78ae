/*
 * Declares the contract for charging a payment against a chosen payment option.
 */
namespace Ozeki
{
	public interface IOzPaymentCharginService
	{
		void Charge(OzPayment payment, OzPaymentOption paymentMethod, out OzPaymentChargeResult paymentResult);
	}
}
