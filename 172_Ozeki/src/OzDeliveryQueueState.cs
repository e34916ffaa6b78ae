/*
 * States a queued delivery can be in, each shown to users through its display-name attribute.
 */
namespace Ozeki
{
    public enum OzDeliveryQueueState
    {
        [OzA_NiceTypeName("Waiting for delivery")]
        WaitingForDelivery,

        [OzA_NiceTypeName("Delivered to the destination")]
        DeliveredToTheDestination,

        [OzA_NiceTypeName("Delivery failed")]
        DeliveryFailed
    }
}
