/*
 * Converts submit reports both ways between OzSubmitReport and OzSubmitReportData for OzMessageEx.
 * The status enum travels as the name OzA_NiceTypeName gives it, and the result date travels as a
 * UTC string. All other fields copy straight across.
 */
using Ozeki.Common;

namespace Ozeki;

internal static class OzSubmitReportEx {
    /// <summary>
    /// SubmitResultDate is renamed SubmitDate on the wire, and the status becomes a name string
    /// through OzA_NiceTypeName.Get.
    /// </summary>
    public static OzSubmitReportData ToSubmitReportData(this OzSubmitReport report) {
        return new OzSubmitReportData {
            SubmitStatus          = OzA_NiceTypeName.Get(report.SubmitStatus),
            SubmitDate            = OzDateTime.ToUtcString(report.SubmitResultDate),
            SubmitReference       = report.SubmitReference,
            StatusMessage         = report.StatusMessage,
            SubmittedToStation    = report.SubmittedToStation,
            SubmittedToConnection = report.SubmittedToConnection,
            SubmittedToAddress    = report.SubmittedToAddress,
            SubmittedThrough      = report.SubmittedThrough
        };
    }

    /// <summary>
    /// Reads the status back by attribute name on SubmitStatusType, which reverses Get above.
    /// </summary>
    public static OzSubmitReport ToSubmitReport(this OzSubmitReportData data) {
        return new OzSubmitReport {
            SubmitStatus          = OzA_NiceTypeName.GetEnumFromAttributeName<OzSubmitReport.SubmitStatusType>(data.SubmitStatus),
            SubmitResultDate      = OzDateTime.FromUtcString(data.SubmitDate),
            SubmitReference       = data.SubmitReference,
            StatusMessage         = data.StatusMessage,
            SubmittedToStation    = data.SubmittedToStation,
            SubmittedToConnection = data.SubmittedToConnection,
            SubmittedToAddress    = data.SubmittedToAddress,
            SubmittedThrough      = data.SubmittedThrough
        };
    }
}
