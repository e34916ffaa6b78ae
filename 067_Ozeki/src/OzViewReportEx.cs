/*
 * Converts view reports both ways between OzViewReport and OzViewReportData. View reports carry no
 * status, so only the date is converted, to or from a UTC string. The ViewedBy fields are renamed
 * ViewedAt on the wire.
 */
using Ozeki.Common;

namespace Ozeki;

internal static class OzViewReportEx {
    public static OzViewReportData ToViewReportData(this OzViewReport report) {
        return new OzViewReportData {
            ViewDate                  = OzDateTime.ToUtcString(report.DateTimeOfView),
            SubmitReference           = report.SubmitReference,
            ViewedAtStation           = report.ViewedByStation,
            ViewedAtConnection        = report.ViewedByConnection,
            ViewedAtAddress           = report.ViewedByAddress,
            ViewReportReceivedThrough = report.ViewReportReceivedThrough
        };
    }

    /// <summary>
    /// Reverses ToViewReportData: the date string is parsed with OzDateTime.FromUtcString, and each
    /// ViewedAt field returns to its ViewedBy property.
    /// </summary>
    public static OzViewReport ToViewReport(this OzViewReportData data) {
        return new OzViewReport {
            DateTimeOfView            = OzDateTime.FromUtcString(data.ViewDate),
            SubmitReference           = data.SubmitReference,
            ViewedByStation           = data.ViewedAtStation,
            ViewedByConnection        = data.ViewedAtConnection,
            ViewedByAddress           = data.ViewedAtAddress,
            ViewReportReceivedThrough = data.ViewReportReceivedThrough
        };
    }
}
