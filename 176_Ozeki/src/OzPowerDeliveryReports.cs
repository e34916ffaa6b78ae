namespace Ozeki
{
    /// <summary>
    /// The power of a connection or user to take part in delivery reports: the reports of the
    /// messages it sends come back to it through OzRouterDeliveryReport.
    /// </summary>
    [OzA_NiceTypeName("Delivery reports")]
    public class OzPowerDeliveryReports : OzPower
    {
    }
}
