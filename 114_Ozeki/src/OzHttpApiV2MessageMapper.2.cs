/*
 * Maps between the platform's message objects and the JSON DTOs of API V2. In one direction it
 * builds delivery tasks from validated send requests. In the other it builds webhook envelopes and
 * GET responses from stored messages. Binary messages are kept as an XML-like text plus TP_* tags;
 * text messages are the plain text with a "Type" tag. ResolveMessageType reads that tag back to
 * decide which fields to fill. Status mapping goes through ResolveDeliveryStatus, which picks a
 * status name, a description and a time from the submit, delivery or view report. Every date goes
 * through ToDateTimeOffset, which turns unset dates into fallbacks.
 */
using System;
using System.Globalization;
using Ozeki.HttpApiV2.Models;
using Ozeki.HttpApiV2.Domain;

namespace Ozeki;

/// <summary>
/// Provides bidirectional mapping between Ozeki SDK message objects and JSON API V2 webhook envelopes.
/// Centralizes business logic for status resolution, timezone parsing, and payload extraction.
/// </summary>
public static class OzHttpApiV2MessageMapper
{
    public const string DefaultMessageType = "text";
    public const string BinaryMessageType = "binary";

    /// <summary>
    /// Standard Ozeki platform tag values mapping internal formats.
    /// </summary>
    public const string TextTag = "SMS:TEXT";
    public const string BinaryTag = "SMS:BINARY:XML";

    /// <summary>
    /// Standard binary message properties defaults.
    /// </summary>
    public const string DefaultBinaryPid = "00";
    public const int DefaultBinaryDcs = 4;

    /// <summary>
    /// Queued status constants.
    /// </summary>
    public const string QueuedStatus = "queued";
    public const string QueuedStatusDescription = "Accepted for delivery";

    /// <summary>
    /// Tag name storing the callback target URL.
    /// </summary>
    public const string WebhookUrlTagName = "HttpUser_WebhookUrl";

    /// <summary>
    /// Event types emitted by the API.
    /// </summary>
    public const string StatusUpdatedEventType = "message.status.updated";
    public const string MessageReceivedEventType = "message.received";

    #region Inbound Event Mapping

    /// <summary>
    /// Builds the "message.received" webhook for an incoming message, reading the payload the same
    /// way as the Full view.
    /// </summary>
    public static OzWebhookEventEnvelope<OzMessageReceivedPayload> CreateMessageReceivedEnvelope(OzMessageDeliveryTask task, string username)
    {
        ArgumentNullException.ThrowIfNull(task, nameof(task));

        OzMessage message = task.Message;

        // 1. Resolve Unique ID
        string messageId = string.IsNullOrWhiteSpace(message.ID) ? task.ID : message.ID;

        // 2. Resolve Timestamps explicitly with local timezone context
        DateTimeOffset now = DateTimeOffset.Now;
        // The received date is used when it is set; otherwise the create date, and if neither is
        // set, the current time.
        DateTimeOffset receivedAt = ToDateTimeOffset(message.ReceivedDate > DateTime.MinValue ? message.ReceivedDate : message.CreateDate, now);

        // 3. Resolve Message Type and Payload Details
        string type = ResolveMessageType(message);
        OzExtractedPayload payload = ExtractPayloadDetails(message, type);

        // 4. Construct Payload
        var payloadDto = new OzMessageReceivedPayload(
            MessageId: messageId,
            From: message.FromAddress,
            To: message.ToAddress ?? string.Empty,
            Type: type,
            Content: payload.Content,
            HexContent: payload.HexContent,
            UserDataHeader: payload.UserDataHeader,
            DataCoding: payload.DataCoding,
            ReceivedAt: receivedAt
        );

        // 5. Construct Envelope
        return new OzWebhookEventEnvelope<OzMessageReceivedPayload>(
            EventId: Guid.NewGuid().ToString(),
            CreatedAt: receivedAt,
            EventType: MessageReceivedEventType,
            Username: username ?? string.Empty,
            Payload: payloadDto
        );
    }

    #endregion

    #region Dispatch Logic Mapping

    /// <summary>
    /// Transforms a sanitized API dispatch specification into an internal Ozeki Task object.
    /// </summary>
    public static OzMessageDeliveryTask CreateDeliveryTask(OzValidatedDispatchSpec spec)
    {
        // Scheduling fields are converted to local time, because the message stores DateTime
        // values that ToDateTimeOffset later reads as local.
        var msg = new OzMessage
        {
            FromAddress = spec.From ?? string.Empty,
            ToAddress = spec.To,
            CreateDate = spec.CreatedAt.LocalDateTime,
            TimeToSend = spec.ScheduledAt.LocalDateTime,
            ValidUntil = spec.ExpiresAt.LocalDateTime
        };

        // Any type other than "binary" (compared case-insensitively) is treated as text.
        if (string.Equals(spec.Type, BinaryMessageType, StringComparison.OrdinalIgnoreCase))
        {
            ConfigureBinaryMessage(msg, spec);
        }
        else
        {
            ConfigureTextMessage(msg, spec);
        }

        // Store callback if resolved
        if (!string.IsNullOrWhiteSpace(spec.WebhookUrl))
        {
            // The webhook URL is stored as a tag on the message, so it travels with it through the
            // delivery pipeline.
            msg.Tags.AddTag(WebhookUrlTagName, spec.WebhookUrl);
        }

        return new OzMessageDeliveryTask(msg);
    }

    /// <summary>
    /// Sets up properly serialized binary XML hex sequences and specialized binary tags.
    /// </summary>
    private static void ConfigureBinaryMessage(OzMessage msg, OzValidatedDispatchSpec spec)
    {
        // DCS is formatted as two hex digits: a DataCoding of 8 gives "08", and a missing one
        // falls back to 4, giving "04".
        string dcsHex = spec.DataCoding?.ToString("X2") ?? DefaultBinaryDcs.ToString("X2");
        string pidHex = DefaultBinaryPid;
        string udhHex = spec.UserDataHeader ?? string.Empty;
        string hexPayload = spec.HexContent ?? string.Empty;

        // Example: hex content "ABCD" with no UDH and DCS 8 gives
        // <sms><pid>00</pid><dcs>08</dcs><udh></udh><ud>ABCD</ud></sms>.
        msg.Text = $"<sms><pid>{pidHex}</pid><dcs>{dcsHex}</dcs><udh>{udhHex}</udh><ud>{hexPayload}</ud></sms>";

        // The same values are also stored as separate tags, which ExtractPayloadDetails reads back
        // when the message is later shown.
        msg.Tags.AddTag("TP_PID", pidHex);
        msg.Tags.AddTag("TP_DCS", dcsHex);
        msg.Tags.AddTag("TP_UDH", udhHex);
        msg.Tags.AddTag("TP_UD", hexPayload);
        // This tag is what ResolveMessageType checks to report the message as binary.
        msg.Tags.AddTag("Type", BinaryTag);
    }

    private static void ConfigureTextMessage(OzMessage msg, OzValidatedDispatchSpec spec)
    {
        msg.Text = spec.Content;
        msg.Tags.AddTag("Type", TextTag);
    }

    #endregion

    #region Outbound Event Mapping

    /// <summary>
    /// Builds the "message.status.updated" webhook; unlike the received event, its CreatedAt is the
    /// time the envelope was built.
    /// </summary>
    public static OzWebhookEventEnvelope<OzMessageStatusUpdatedPayload> CreateStatusUpdatedEnvelope(
        OzMessageDeliveryTask task,
        OzMessageFolder targetFolder,
        string username)
    {
        ArgumentNullException.ThrowIfNull(task, nameof(task));

        OzMessage message = task.Message;
        string messageId = string.IsNullOrWhiteSpace(message.ID) ? task.ID : message.ID;

        DateTimeOffset now = DateTimeOffset.Now;
        // If the message has no create date, the current time is used; it is also the fallback
        // time for the status.
        DateTimeOffset createdAt = ToDateTimeOffset(message.CreateDate, now);

        OzDeliveryStatusMetadata meta = ResolveDeliveryStatus(message, targetFolder, createdAt);

        var payloadDto = new OzMessageStatusUpdatedPayload(
            MessageId: messageId,
            Folder: targetFolder.ToApiName(),
            Status: meta.Status,
            StatusDescription: meta.StatusDescription,
            UpdatedAt: meta.UpdatedAt
        );

        return new OzWebhookEventEnvelope<OzMessageStatusUpdatedPayload>(
            EventId: Guid.NewGuid().ToString(),
            CreatedAt: now,
            EventType: StatusUpdatedEventType,
            Username: username ?? string.Empty,
            Payload: payloadDto
        );
    }

    #endregion

    #region POST Direct Response Response Factory Helpers

    /// <summary>
    /// Projects a validated task directly into a synchronous queued response object.
    /// </summary>
    public static OzMessageResponse ToQueuedMessageResponse(OzMessageDeliveryTask task, OzValidatedDispatchSpec spec)
    {
        ArgumentNullException.ThrowIfNull(task, nameof(task));

        // Only a send time strictly later than the creation time counts as scheduled; equal times,
        // for example both 10:00, put the message in the Outbox.
        OzMessageFolder folder = spec.ScheduledAt > spec.CreatedAt ? OzMessageFolder.Scheduled : OzMessageFolder.Outbox;

        return new OzMessageResponse(
            ClientReference: spec.ClientReference,
            MessageId: task.Message.ID,
            Folder: folder.ToApiName(),
            From: spec.From,
            To: spec.To,
            Type: spec.Type,
            Content: spec.Content,
            HexContent: spec.HexContent,
            UserDataHeader: spec.UserDataHeader,
            DataCoding: spec.DataCoding,
            Status: QueuedStatus,
            StatusDescription: QueuedStatusDescription,
            UpdatedAt: spec.CreatedAt,
            CreatedAt: spec.CreatedAt,
            TimeToSend: spec.ScheduledAt,
            ValidUntil: spec.ExpiresAt
        );
    }

    #endregion

    #region GET Response Mapping APIs

    /// <summary>
    /// Holds either text content or the binary hex fields; the fields that do not apply are null.
    /// </summary>
    private readonly record struct OzExtractedPayload(string? Content, string? HexContent, string? UserDataHeader, int? DataCoding);

    /// <summary>
    /// Extracts payload fields (text vs hex binary) based on message content types.
    /// </summary>
    private static OzExtractedPayload ExtractPayloadDetails(OzMessage msg, string msgType)
    {
        if (!string.Equals(msgType, BinaryMessageType, StringComparison.OrdinalIgnoreCase))
        {
            return new OzExtractedPayload(Content: msg.Text, HexContent: null, UserDataHeader: null, DataCoding: null);
        }

        // Binary fields come from the TP_* tags set by ConfigureBinaryMessage, not from parsing
        // the XML-like text.
        string? hexContent = msg.Tags?.GetTag("TP_UD");
        string? udh = msg.Tags?.GetTag("TP_UDH");
        // A blank UDH is returned as null rather than as an empty string.
        string? normalizedUdh = string.IsNullOrWhiteSpace(udh) ? null : udh;

        // TP_DCS is parsed as hex: "08" gives 8 and "F5" gives 245. A missing or unparsable tag
        // gives the default, 4.
        int dcsValue = int.TryParse(msg.Tags?.GetTag("TP_DCS"), NumberStyles.HexNumber, null, out int parsedDcs)
            ? parsedDcs
            : DefaultBinaryDcs;

        return new OzExtractedPayload(
            Content: null,
            HexContent: hexContent,
            UserDataHeader: normalizedUdh,
            DataCoding: dcsValue
        );
    }

    /// <summary>
    /// Maps an Ozeki message entity to an API presentation response DTO using the declared view level.
    /// </summary>
    public static OzMessageResponse ToMessageResponse(
        OzMessageDeliveryTask task,
        OzMessageFolder folder,
        OzMessageView view = OzMessageView.Basic)
    {
        ArgumentNullException.ThrowIfNull(task, nameof(task));

        string messageId = string.IsNullOrWhiteSpace(task.Message.ID) ? task.ID : task.Message.ID;
        // The requested view is first resolved to an effective view; any result other than
        // StatusOnly or Full is mapped as Basic.
        OzMessageView resolvedView = view.ResolveEffectiveView();

        return resolvedView switch
        {
            OzMessageView.StatusOnly => MapStatusOnlyResponse(task, folder, messageId),
            OzMessageView.Full => MapFullResponse(task, folder, messageId),
            _ => MapBasicResponse(task, folder, messageId)
        };
    }

    private static OzMessageResponse MapStatusOnlyResponse(OzMessageDeliveryTask task, OzMessageFolder folder, string messageId)
    {
        // For folders without an outgoing status, only the message ID is returned.
        if (!folder.IsOutgoingWithStatus())
        {
            return new OzMessageResponse(ClientReference: null, MessageId: messageId);
        }

        DateTimeOffset now = DateTimeOffset.Now;
        DateTimeOffset createdAt = ToDateTimeOffset(task.Message.CreateDate, now);
        OzDeliveryStatusMetadata meta = ResolveDeliveryStatus(task.Message, folder, createdAt);

        return new OzMessageResponse(
            ClientReference: null,
            MessageId: messageId,
            Folder: null,
            From: null,
            To: null,
            Type: null,
            Content: null,
            HexContent: null,
            UserDataHeader: null,
            DataCoding: null,
            Status: meta.Status,
            StatusDescription: meta.StatusDescription,
            UpdatedAt: meta.UpdatedAt
        );
    }

    private static OzMessageResponse MapBasicResponse(OzMessageDeliveryTask task, OzMessageFolder folder, string messageId)
    {
        OzMessage msg = task.Message;
        DateTimeOffset now = DateTimeOffset.Now;
        DateTimeOffset createdAt = ToDateTimeOffset(msg.CreateDate, now);
        // Unset times fall back in a chain: with all three unset, CreatedAt is now, TimeToSend
        // equals CreatedAt, and ValidUntil is CreatedAt plus 7 days.
        DateTimeOffset timeToSend = ToDateTimeOffset(msg.TimeToSend, createdAt);
        DateTimeOffset validUntil = ToDateTimeOffset(msg.ValidUntil, timeToSend.AddDays(7));

        string type = ResolveMessageType(msg);
        // Status fields are filled only for folders where IsOutgoingWithStatus is true; for others
        // they stay null.
        OzDeliveryStatusMetadata? meta = folder.IsOutgoingWithStatus() ? ResolveDeliveryStatus(msg, folder, createdAt) : null;

        return new OzMessageResponse(
            ClientReference: null,
            MessageId: messageId,
            Folder: folder.ToApiName(),
            From: msg.FromAddress,
            To: msg.ToAddress ?? string.Empty,
            Type: type,
            Content: null,
            HexContent: null,
            UserDataHeader: null,
            DataCoding: null,
            Status: meta?.Status,
            StatusDescription: meta?.StatusDescription,
            UpdatedAt: meta?.UpdatedAt,
            CreatedAt: createdAt,
            TimeToSend: timeToSend,
            ValidUntil: validUntil
        );
    }

    private static OzMessageResponse MapFullResponse(OzMessageDeliveryTask task, OzMessageFolder folder, string messageId)
    {
        OzMessage msg = task.Message;
        DateTimeOffset now = DateTimeOffset.Now;
        DateTimeOffset createdAt = ToDateTimeOffset(msg.CreateDate, now);
        DateTimeOffset timeToSend = ToDateTimeOffset(msg.TimeToSend, createdAt);
        DateTimeOffset validUntil = ToDateTimeOffset(msg.ValidUntil, timeToSend.AddDays(7));

        string type = ResolveMessageType(msg);
        // The payload is read according to the resolved type, so text messages fill Content and
        // binary ones fill the hex fields.
        OzExtractedPayload payload = ExtractPayloadDetails(msg, type);
        OzDeliveryStatusMetadata? meta = folder.IsOutgoingWithStatus() ? ResolveDeliveryStatus(msg, folder, createdAt) : null;

        return new OzMessageResponse(
            ClientReference: null,
            MessageId: messageId,
            Folder: folder.ToApiName(),
            From: msg.FromAddress,
            To: msg.ToAddress ?? string.Empty,
            Type: type,
            Content: payload.Content,
            HexContent: payload.HexContent,
            UserDataHeader: payload.UserDataHeader,
            DataCoding: payload.DataCoding,
            Status: meta?.Status,
            StatusDescription: meta?.StatusDescription,
            UpdatedAt: meta?.UpdatedAt,
            CreatedAt: createdAt,
            TimeToSend: timeToSend,
            ValidUntil: validUntil
        );
    }

    #endregion

    #region Shared Helpers

    private static string ResolveMessageType(OzMessage msg)
    {
        string? typeTag = msg.Tags?.GetTag("Type");
        // Only the exact binary tag (compared case-insensitively) counts as binary; a missing or
        // other tag gives "text".
        if (string.Equals(typeTag, BinaryTag, StringComparison.OrdinalIgnoreCase))
        {
            return BinaryMessageType;
        }
        return DefaultMessageType;
    }

    /// <summary>
    /// Drills down into Ozeki's internal status objects to resolve definitive
    /// API status names, descriptions, and event timestamps.
    /// </summary>
    private static OzDeliveryStatusMetadata ResolveDeliveryStatus(
        OzMessage msg,
        OzMessageFolder folder,
        DateTimeOffset createdAt)
    {
        // Submit statuses use the submit report, delivery statuses use the delivery report, and
        // any unlisted status is reported as queued at the creation time.
        return msg.DeliveryStatus switch
        {
            OzMessageDeliveryStatus.NotYetSubmitted => ResolveNotYetSubmitted(msg, folder, createdAt),
            OzMessageDeliveryStatus.Submitted => CreateSubmitStatus(msg, "submitted", "Submitted", createdAt),
            OzMessageDeliveryStatus.PartiallySubmitted => CreateSubmitStatus(msg, "partiallysubmitted", "Partially submitted", createdAt),
            OzMessageDeliveryStatus.SubmitFailed => CreateSubmitStatus(msg, "submitfailed", "Submit failed", createdAt),
            OzMessageDeliveryStatus.Delivered => CreateDeliveryStatus(msg, "delivered", "Delivered", createdAt),
            OzMessageDeliveryStatus.PartiallyDelivered => CreateDeliveryStatus(msg, "partiallydelivered", "Partially delivered", createdAt),
            OzMessageDeliveryStatus.DeliveryFailed => CreateDeliveryStatus(msg, "deliveryfailed", "Delivery failed", createdAt),
            OzMessageDeliveryStatus.Viewed => CreateViewStatus(msg, createdAt),
            _ => new OzDeliveryStatusMetadata(QueuedStatus, QueuedStatusDescription, createdAt)
        };
    }

    private static OzDeliveryStatusMetadata ResolveNotYetSubmitted(OzMessage msg, OzMessageFolder folder, DateTimeOffset createdAt)
    {
        // A message that was never submitted and sits in the NotSent folder is reported as
        // rejected; in any other folder it is reported as queued.
        if (folder == OzMessageFolder.NotSent)
            return CreateSubmitStatus(msg, "rejected", "Rejected", createdAt);

        return new OzDeliveryStatusMetadata(QueuedStatus, QueuedStatusDescription, createdAt);
    }

    private static OzDeliveryStatusMetadata CreateSubmitStatus(OzMessage msg, string status, string defaultDesc, DateTimeOffset fallbackDate)
    {
        var report = msg.SubmitReport;
        // The report's own status message wins when it is not blank; otherwise the fixed
        // description is used.
        string desc = !string.IsNullOrWhiteSpace(report?.StatusMessage) ? report.StatusMessage : defaultDesc;
        // The date comes from the report when it is set, else from SubmittedOrFailedDate, and if
        // that is unset too, ToDateTimeOffset returns fallbackDate.
        DateTime date = report != null && report.SubmitResultDate > DateTime.MinValue
            ? report.SubmitResultDate
            : msg.SubmittedOrFailedDate;

        return new OzDeliveryStatusMetadata(status, desc, ToDateTimeOffset(date, fallbackDate));
    }

    private static OzDeliveryStatusMetadata CreateDeliveryStatus(OzMessage msg, string status, string defaultDesc, DateTimeOffset fallbackDate)
    {
        var report = msg.DeliveryReport;
        string desc = !string.IsNullOrWhiteSpace(report?.StatusMessage) ? report.StatusMessage : defaultDesc;
        DateTime date = report != null && report.DeliveryDate > DateTime.MinValue
            ? report.DeliveryDate
            : msg.SubmittedOrFailedDate;

        return new OzDeliveryStatusMetadata(status, desc, ToDateTimeOffset(date, fallbackDate));
    }

    private static OzDeliveryStatusMetadata CreateViewStatus(OzMessage msg, DateTimeOffset fallbackDate)
    {
        var report = msg.ViewReport;
        string desc = report?.ToString() ?? "Viewed";
        // Without a view report, MinValue makes ToDateTimeOffset return the fallback date.
        DateTime date = report != null ? report.DateTimeOfView : DateTime.MinValue;

        return new OzDeliveryStatusMetadata("viewed", desc, ToDateTimeOffset(date, fallbackDate));
    }

    /// <summary>
    /// Converts Ozeki DateTime (usually local or unspecified) to DateTimeOffset.
    /// Safeguards against placeholder values such as DateTime.MinValue or MaxValue.
    /// </summary>
    private static DateTimeOffset ToDateTimeOffset(DateTime dateTime, DateTimeOffset fallback)
    {
        // DateTime.MinValue and MaxValue mean "not set", so the caller's fallback is returned in
        // their place.
        if (dateTime <= DateTime.MinValue || dateTime >= DateTime.MaxValue)
        {
            return fallback;
        }

        // Setting Kind to Unspecified lets the DateTimeOffset constructor accept the local offset;
        // with Kind Utc it would throw for any non-zero offset.
        var unspecifiedDate = DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified);
        // The offset is looked up for that exact date, so dates on either side of a
        // daylight-saving change get their own offsets.
        var localUtcOffset = TimeZoneInfo.Local.GetUtcOffset(unspecifiedDate);

        return new DateTimeOffset(unspecifiedDate, localUtcOffset);
    }

    #endregion
}
