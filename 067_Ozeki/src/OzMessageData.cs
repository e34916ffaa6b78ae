/*
 * Wire form of a message, converted to and from OzMessage by OzMessageEx. Dates are UTC strings,
 * and reports are arrays of their own data contracts. A file message travels as an attachment,
 * with Text left null.
 */
namespace Ozeki;

[System.Runtime.Serialization.DataContract]
internal class OzMessageData {
    [System.Runtime.Serialization.DataMember] public string? ID;
    [System.Runtime.Serialization.DataMember] public string? FromStation;
    /// <summary>
    /// From and To carry the values that OzMessage keeps as FromConnection and ToConnection.
    /// </summary>
    [System.Runtime.Serialization.DataMember] public string? From;
    [System.Runtime.Serialization.DataMember] public string? FromAddress;
    [System.Runtime.Serialization.DataMember] public string? ToStation;
    [System.Runtime.Serialization.DataMember] public string? To;
    [System.Runtime.Serialization.DataMember] public string? ToAddress;
    [System.Runtime.Serialization.DataMember] public string? Text;
    /// <summary>
    /// Each Date field is written by OzDateTime.ToUtcString and read back by
    /// OzDateTime.FromUtcString.
    /// </summary>
    [System.Runtime.Serialization.DataMember] public string? DateCreated;
    [System.Runtime.Serialization.DataMember] public string? DateSubmitted;
    [System.Runtime.Serialization.DataMember] public string? DateReceived;
    [System.Runtime.Serialization.DataMember] public string? DateFailed;
    [System.Runtime.Serialization.DataMember] public string? DateValidUntil;
    [System.Runtime.Serialization.DataMember] public string? DateTimeToSend;

    [System.Runtime.Serialization.DataMember] public bool IsDeleted;
    [System.Runtime.Serialization.DataMember] public bool IsHighlighted;

    [System.Runtime.Serialization.DataMember] public bool IsSubmitted;
    [System.Runtime.Serialization.DataMember] public bool IsDelivered;
    [System.Runtime.Serialization.DataMember] public bool IsViewed;

    [System.Runtime.Serialization.DataMember] public bool IsSubmitReportRequested;
    [System.Runtime.Serialization.DataMember] public bool IsDeliveryReportRequested;
    [System.Runtime.Serialization.DataMember] public bool IsModified;

    /// <summary>
    /// Set only when the message tags hold MessageIDOriginal. When reading, the two fields below
    /// become tags only while this flag is true.
    /// </summary>
    [System.Runtime.Serialization.DataMember] public bool IsModificationMessage;
    [System.Runtime.Serialization.DataMember] public string? ModificationOf;
    [System.Runtime.Serialization.DataMember] public string? ModifiedBy;

    [System.Runtime.Serialization.DataMember] public string? Signature;

    [System.Runtime.Serialization.DataMember] public System.Collections.Generic.Dictionary<string, string>? Tags;
    /// <summary>
    /// Only the first attachment is read into a message, and at most one attachment is written.
    /// </summary>
    [System.Runtime.Serialization.DataMember] public OzAttachmentData[]? Attachments;

    /// <summary>
    /// Each report array stays null on output when the message has no reports of that kind.
    /// </summary>
    [System.Runtime.Serialization.DataMember] public OzSubmitReportData[]? SubmitReports;
    [System.Runtime.Serialization.DataMember] public OzProgressReportData[]? ProgressReports;
    [System.Runtime.Serialization.DataMember] public OzDeliveryReportData[]? DeliveryReports;
    [System.Runtime.Serialization.DataMember] public OzViewReportData[]? ViewReports;
}
