/*
 * Lifecycle stages of an order, from payment through delivery or dispute.
 */
namespace Ozeki
{
	public enum OzOrderState
	{
		AwaitingPayment,
		AwaitingShipment,
		AwaitingDelivery,
		Finished,
		UnderDispute
	}
}
