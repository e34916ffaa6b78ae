/*
 * Both is its own value 2, not a combination of flags.
 */
namespace CyvaRix.Config.Types
{
    public enum DeliveryReportAction
    {
        DeliveredToNetwork,
        DeliveredToHandset,
        Both
    }
}
