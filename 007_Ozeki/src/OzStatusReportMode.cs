namespace Ozeki
{
    /// <summary>
    /// How the MTN Cameroon connection learns the delivery status of a sent message: the operator
    /// calls its delivery receipt URL (Notify), or it asks with getSmsDeliveryStatus (Get).
    /// </summary>
    public enum OzStatusReportMode
    {
        Notify,
        Get
    }
}
