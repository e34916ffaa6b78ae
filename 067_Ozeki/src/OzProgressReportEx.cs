/*
 * Converts progress reports both ways between OzProgressReport and OzProgressReportData for
 * OzMessageEx. Unlike the submit and delivery converters, it copies the status as a string with no
 * enum lookup, so only the date needs converting.
 */
using Ozeki.Common;

namespace Ozeki;

internal static class OzProgressReportEx {
    /// <summary>
    /// DateTimeOfProgress is written as a UTC string into ProgressDate; every other field copies
    /// across unchanged.
    /// </summary>
    public static OzProgressReportData ToProgressReportData(this OzProgressReport report) {
        return new OzProgressReportData {
            ProgressStatus                = report.ProgressStatus,
            ProgressDate                  = OzDateTime.ToUtcString(report.DateTimeOfProgress),
            SubmitReference               = report.SubmitReference,
            StatusMessage                 = report.StatusMessage,
            ProgressToStation             = report.ProgressToStation,
            ProgressToConnection          = report.ProgressToConnection,
            ProgressToAddress             = report.ProgressToAddress,
            ProgressReportReceivedThrough = report.ProgressReportReceivedThrough
        };
    }

    /// <summary>
    /// Parses ProgressDate back with OzDateTime.FromUtcString, the inverse of the formatting used
    /// above.
    /// </summary>
    public static OzProgressReport ToProgressReport(this OzProgressReportData data) {
        return new OzProgressReport {
            ProgressStatus                = data.ProgressStatus,
            DateTimeOfProgress            = OzDateTime.FromUtcString(data.ProgressDate),
            SubmitReference               = data.SubmitReference,
            StatusMessage                 = data.StatusMessage,
            ProgressToStation             = data.ProgressToStation,
            ProgressToConnection          = data.ProgressToConnection,
            ProgressToAddress             = data.ProgressToAddress,
            ProgressReportReceivedThrough = data.ProgressReportReceivedThrough
        };
    }
}
