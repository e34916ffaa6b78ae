/*
 * Translates messages both ways between OzMessage and its serializable OzMessageData. ToMessage
 * copies fields, parses date strings, turns the first attachment into FILE_MESSAGE control text,
 * restores modification tags and appends reports; ToMessageData reverses each step. The private
 * helpers come in overload pairs, one per direction, chosen by argument order. Converting each
 * single report is left to the report extension classes.
 */
using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki;

internal static class OzMessageEx {
    /// <summary>
    /// Scalar fields are copied first; then tags, modification tags and reports are layered onto
    /// msg in that order. Text comes from getMessageText, so a message with attachments gets
    /// control text instead of data.Text.
    /// </summary>
    public static OzMessage ToMessage(this OzMessageData data) {
        OzMessage msg = new OzMessage {
            ID             = data.ID,
            FromStation    = data.FromStation,
            FromConnection = data.From,
            FromAddress    = data.FromAddress,
            ToStation      = data.ToStation,
            ToConnection   = data.To,
            ToAddress      = data.ToAddress,
            Text           = getMessageText(data),
            CreateDate     = OzDateTime.FromUtcString(data.DateCreated),
            SubmittedDate  = OzDateTime.FromUtcString(data.DateSubmitted),
            ReceivedDate   = OzDateTime.FromUtcString(data.DateReceived),
            FailedDate     = OzDateTime.FromUtcString(data.DateFailed),
            ValidUntil     = OzDateTime.FromUtcString(data.DateValidUntil),
            TimeToSend     = OzDateTime.FromUtcString(data.DateTimeToSend),
            IsDeleted      = data.IsDeleted,
            IsModified     = data.IsModified,
            IsHighlighted  = data.IsHighlighted,
            IsSubmitted    = data.IsSubmitted,
            IsDelivered    = data.IsDelivered,
            IsViewed       = data.IsViewed,
            IsSubmitReportRequested   = data.IsSubmitReportRequested,
            IsDeliveryReportRequested = data.IsDeliveryReportRequested,
            Signature                 = data.Signature
        };

        // Tags are optional on the wire, so they are merged into msg.Tags only when present.
        if (data.Tags != null) {
            msg.Tags.AddTag(data.Tags, true);
        }

        // Runs after the tag merge, so the modification tags are added on top of whatever
        // data.Tags supplied.
        addModificationInfo(msg, data);
        addReports(msg, data);
        return msg;
    }

    /// <summary>
    /// Returns data.Text when there are no attachments. Otherwise it encodes only the first
    /// attachment as a FILE_MESSAGE control message and returns that text, ignoring data.Text.
    /// </summary>
    private static string getMessageText(OzMessageData data) {
        if (data.Attachments == null || data.Attachments.Length == 0) {
            return data.Text;
        }
        OzAttachmentData a = data.Attachments[0];

        OzMessageSystem control = new OzMessageSystem();
        control.Command = "FILE_MESSAGE";
        // These parameter names must match the keys that addAttachment reads when it turns the
        // text back into an attachment.
        control.Params.TryAdd("AESKey",    a.EncryptionKey);
        control.Params.TryAdd("NiceName",  a.NiceName);
        control.Params.TryAdd("HASHFILENAME", a.StoredName);
        // A size of 0 or less is left out, and addAttachment then leaves Size at 0. A size of
        // 2048, for example, is written as the string "2048".
        if (a.Size > 0) {
            control.Params.TryAdd("FileSize", a.Size.ToString());
        }
        return control.ToString();
    }

    /// <summary>
    /// Acts only on modification messages and skips null or empty ids, so a flagged message with
    /// neither id gets no tags.
    /// </summary>
    private static void addModificationInfo(OzMessage message, OzMessageData data) {
        if (!data.IsModificationMessage) {
            return;
        }
        if (!string.IsNullOrEmpty(data.ModificationOf)) {
            message.Tags.AddTag("MessageIDOriginal", data.ModificationOf);
        }
        if (!string.IsNullOrEmpty(data.ModifiedBy)) {
            message.Tags.AddTag("MessageIDModifier", data.ModifiedBy);
        }
    }

    /// <summary>
    /// Appends submit, progress, delivery and viewed reports in that order; each helper returns
    /// early on a null or empty array.
    /// </summary>
    private static void addReports(OzMessage msg, OzMessageData src) {
        addSubmitReports(msg,   src);
        addProgressReports(msg, src);
        addDeliveryReports(msg, src);
        addViewedReports(msg,   src);
    }

    /// <summary>
    /// Each wire report goes through ToSubmitReport and is added to msg one at a time. The three
    /// helpers below follow the same pattern with their own types.
    /// </summary>
    private static void addSubmitReports(OzMessage msg, OzMessageData src) {
        if (src.SubmitReports == null || src.SubmitReports.Length == 0) {
            return;
        }
        foreach (OzSubmitReportData report in src.SubmitReports) {
            OzSubmitReport r = report.ToSubmitReport();
            msg.AddSubmitReport(r);
        }
    }

    private static void addProgressReports(OzMessage msg, OzMessageData src) {
        if (src.ProgressReports == null || src.ProgressReports.Length == 0) {
            return;
        }
        foreach (OzProgressReportData report in src.ProgressReports) {
            OzProgressReport r = report.ToProgressReport();
            msg.AddToProgressReportList(r);
        }
    }

    private static void addDeliveryReports(OzMessage msg, OzMessageData src) {
        if (src.DeliveryReports == null || src.DeliveryReports.Length == 0) {
            return;
        }
        foreach (OzDeliveryReportData report in src.DeliveryReports) {
            OzDeliveryReport r = report.ToDeliveryReport();
            msg.AddToDeliveryReportList(r);
        }
    }

    private static void addViewedReports(OzMessage msg, OzMessageData src) {
        if (src.ViewReports == null || src.ViewReports.Length == 0) {
            return;
        }
        foreach (OzViewReportData report in src.ViewReports) {
            OzViewReport r = report.ToViewReport();
            msg.AddViewedReport(r);
        }
    }

    /// <summary>
    /// Mirrors ToMessage. It copies scalar fields, formats dates as UTC strings and takes the tags
    /// from GetTagsCopy. It then sets the modification fields, swaps a file message's text for an
    /// attachment and fills the report arrays.
    /// </summary>
    public static OzMessageData ToMessageData(this OzMessage message) {
        OzMessageData data = new OzMessageData {
            ID                        = message.ID,
            FromStation               = message.FromStation,
            From                      = message.FromConnection,
            FromAddress               = message.FromAddress,
            ToStation                 = message.ToStation,
            To                        = message.ToConnection,
            ToAddress                 = message.ToAddress,
            Text                      = message.Text,
            DateCreated               = OzDateTime.ToUtcString(message.CreateDate),
            DateSubmitted             = OzDateTime.ToUtcString(message.SubmittedDate),
            DateReceived              = OzDateTime.ToUtcString(message.ReceivedDate),
            DateFailed                = OzDateTime.ToUtcString(message.FailedDate),
            DateValidUntil            = OzDateTime.ToUtcString(message.ValidUntil),
            DateTimeToSend            = OzDateTime.ToUtcString(message.TimeToSend),
            IsDeleted                 = message.IsDeleted,
            IsModified                = message.IsModified,
            IsHighlighted             = message.IsHighlighted,
            IsSubmitted               = message.IsSubmitted,
            IsDelivered               = message.IsDelivered,
            IsViewed                  = message.IsViewed,
            IsSubmitReportRequested   = message.IsSubmitReportRequested,
            IsDeliveryReportRequested = message.IsDeliveryReportRequested,
            Signature                 = message.Signature,
            Tags                      = message.Tags.GetTagsCopy()
        };

        addModificationInfo(data, message);
        addAttachment(data, message);
        addReports(data, message);
        return data;
    }

    /// <summary>
    /// The MessageIDOriginal tag alone decides IsModificationMessage. MessageIDModifier is read
    /// only after that tag is found, so a modifier tag on its own is not carried over.
    /// </summary>
    private static void addModificationInfo(OzMessageData data, OzMessage message) {
        if (!message.Tags.ContainsTag("MessageIDOriginal")) {
            return;
        }

        string original = message.Tags.GetTag("MessageIDOriginal");
        data.IsModificationMessage = true;
        data.ModificationOf        = original;

        if (!message.Tags.ContainsTag("MessageIDModifier")) {
            return;
        }

        string modifier = message.Tags.GetTag("MessageIDModifier");
        data.ModifiedBy = modifier;
    }

    /// <summary>
    /// Acts only on file messages: the text is decoded into control parameters, which become the
    /// single attachment.
    /// </summary>
    private static void addAttachment(OzMessageData data, OzMessage message) {
        if (!message.IsFileMessage()) {
            return;
        }
        OzMessageSystem msg = OzMessageSystem.Decode(message);
        
        string aesKey  = msg.Params["AESKey"];
        string hashFileName = msg.Params["HASHFILENAME"];
        string niceName  = msg.Params["NiceName"];
        
        OzAttachmentData a = new OzAttachmentData {
            EncryptionKey = aesKey,
            StoredName    = hashFileName,
            NiceName      = niceName
        };
        // FileSize is optional because getMessageText leaves it out for sizes of 0 or less; a
        // missing or unparsable value leaves Size at 0.
        if (msg.Params.TryGetValue("FileSize", out string sizeString) && long.TryParse(sizeString, out long size)) {
            a.Size = size;
        }

        // Text is cleared because ToMessage rebuilds the text from the attachment and ignores
        // data.Text whenever attachments exist.
        data.Text = null;
        data.Attachments = new[] { a };
    }

    /// <summary>
    /// Uses the same report order as the other direction; each helper leaves its array null when
    /// the message has no reports of that kind.
    /// </summary>
    private static void addReports(OzMessageData data, OzMessage src) {
        addSubmitReports(data,   src);
        addProgressReports(data, src);
        addDeliveryReports(data, src);
        addViewedReports(data,   src);
    }

    /// <summary>
    /// Fills an array of the same length as the list from GetSubmitReportListCopy, index by index;
    /// the progress, delivery and viewed helpers below differ only in types. For example, three
    /// submit reports give a three-element SubmitReports array in list order.
    /// </summary>
    private static void addSubmitReports(OzMessageData data, OzMessage src) {
        List<OzSubmitReport> reports = src.GetSubmitReportListCopy();
        if (reports.Count == 0) {
            return;
        }
        data.SubmitReports = new OzSubmitReportData[reports.Count];
        for (int i = 0; i < reports.Count; i++) {
            OzSubmitReportData r = reports[i].ToSubmitReportData();
            data.SubmitReports[i] = r;
        }
    }

    private static void addProgressReports(OzMessageData data, OzMessage src) {
        List<OzProgressReport> reports = src.GetProgressReportListCopy();
        if (reports.Count == 0) {
            return;
        }
        data.ProgressReports = new OzProgressReportData[reports.Count];
        for (int i = 0; i < reports.Count; i++) {
            OzProgressReportData r = reports[i].ToProgressReportData();
            data.ProgressReports[i] = r;
        }
    }

    private static void addDeliveryReports(OzMessageData data, OzMessage src) {
        List<OzDeliveryReport> reports = src.GetDeliveryReportListCopy();
        if (reports.Count == 0) {
            return;
        }
        data.DeliveryReports = new OzDeliveryReportData[reports.Count];
        for (int i = 0; i < reports.Count; i++) {
            OzDeliveryReportData r = reports[i].ToDeliveryReportData();
            data.DeliveryReports[i] = r;
        }
    }

    private static void addViewedReports(OzMessageData data, OzMessage src) {
        List<OzViewReport> reports = src.GetViewedReportsCopy();
        if (reports.Count == 0) {
            return;
        }
        data.ViewReports = new OzViewReportData[reports.Count];
        for (int i = 0; i < reports.Count; i++) {
            OzViewReportData r = reports[i].ToViewReportData();
            data.ViewReports[i] = r;
        }
    }
}
