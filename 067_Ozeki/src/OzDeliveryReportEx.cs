/*
 * Converts delivery reports both ways, one report per call, between OzDeliveryReport and
 * OzDeliveryReportData for OzMessageEx. The status enum travels as the name OzA_NiceTypeName gives
 * it, and the date travels as a UTC string.
 */
using Ozeki.Common;

namespace Ozeki;

internal static class OzDeliveryReportEx {
    /// <summary>
    /// Maps DeliveryReportReceivedOnConnection to DeliveryReportReceivedThrough. Both directions
    /// must use matching name and date conversions, or a round trip will not give back the same
    /// status and date.
    /// </summary>
    public static OzDeliveryReportData ToDeliveryReportData(this OzDeliveryReport report) {
        return new OzDeliveryReportData {
            DeliveryStatus                = OzA_NiceTypeName.Get(report.DeliveryStatus),
            DeliveryDate                  = OzDateTime.ToUtcString(report.DeliveryDate),
            SubmitReference               = report.SubmitReference,
            StatusMessage                 = report.StatusMessage,
            DeliveredToStation            = report.DeliveredToStation,
            DeliveredToConnection         = report.DeliveredToConnection,
            DeliveredToAddress            = report.DeliveredToAddress,
            DeliveryReportReceivedThrough = report.DeliveryReportReceivedOnConnection
        };
    }

    /// <summary>
    /// Looks up the status string as an attribute name on DeliveryStatusType, which reverses Get
    /// above.
    /// </summary>
    public static OzDeliveryReport ToDeliveryReport(this OzDeliveryReportData data) {
        return new OzDeliveryReport {
            DeliveryStatus                     = OzA_NiceTypeName.GetEnumFromAttributeName<OzDeliveryReport.DeliveryStatusType>(data.DeliveryStatus),
            DeliveryDate                       = OzDateTime.FromUtcString(data.DeliveryDate),
            SubmitReference                    = data.SubmitReference,
            StatusMessage                      = data.StatusMessage,
            DeliveredToStation                 = data.DeliveredToStation,
            DeliveredToConnection              = data.DeliveredToConnection,
            DeliveredToAddress                 = data.DeliveredToAddress,
            DeliveryReportReceivedOnConnection = data.DeliveryReportReceivedThrough
        };
    }
}
