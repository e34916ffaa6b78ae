/*
 * Converts between HTTP API v2 models and OzMessage delivery tasks, in both directions. On
 * dispatch, CreateDeliveryTask turns a validated spec into an OzMessage. The message kind goes
 * into "Type" and "SMSClass" tags, and the payload goes into Text plus tags that the Extract
 * methods later read back by the same names. On read, ResolveMessageType recovers the kind from
 * "SMSClass", and ToMessageResponse or the two webhook envelope builders project the message into
 * API records. Delivery status comes from DeliveryStatus and the matching report. Every stored
 * DateTime passes through ToDateTimeOffset, which replaces unset values with a chained fallback.
 */
using System;
using System.Collections.Generic;
using Ozeki.HttpApiV2.Domain;
using Ozeki.HttpApiV2.Models;

namespace Ozeki;

public static class OzHttpApiV2MessageMapper
{
    /// <summary>
    /// These are the API-facing type names. They are compared case-insensitively both when
    /// dispatching and when extracting, and "text" is also what any unrecognised message resolves
    /// to.
    /// </summary>
    public const string DefaultMessageType = "text";
    public const string BinaryMessageType = "binary";
    public const string MediaMessageType = "media";
    /// <summary>
    /// These values go into the "Type" tag. The two class tags go into "SMSClass", which is the
    /// only tag ResolveMessageType inspects, so a text message needs no class tag to resolve as
    /// "text".
    /// </summary>
    public const string TextTag = "SMS:TEXT";
    public const string BinaryTag = "SMS:BINARY:XML";
    public const string BinaryClassTag = "Ozeki.OzSMSMessage_BinaryXML";
    public const string MmsTag = "MMS:XML";
    public const string MmsClassTag = "Ozeki.OzSMSMessage_MultimediaMessage";
    /// <summary>
    /// These defaults are used when building a binary message whose spec has no DataCoding, and
    /// again when a stored "TP_DCS" tag is missing or not valid hex.
    /// </summary>
    public const string DefaultBinaryPid = "00";
    public const int DefaultBinaryDcs = 4;
    public const string QueuedStatus = "queued";
    public const string QueuedStatusDescription = "Accepted for delivery";
    /// <summary>
    /// This tag is written only when the spec carries a non-blank webhook URL.
    /// </summary>
    public const string WebhookUrlTagName = "HttpUser_WebhookUrl";
    public const string StatusUpdatedEventType = "message.status.updated";
    public const string MessageReceivedEventType = "message.received";

    /// <summary>
    /// Builds the webhook envelope for an inbound message. The ID falls back to the task ID when
    /// the message ID is blank. The timestamp prefers ReceivedDate, then CreateDate, then the
    /// current time. The envelope Time is that received time rather than the moment of the call.
    /// Each call generates a new GUID, so repeated calls for one message produce distinct event
    /// IDs.
    /// </summary>
    public static Ozeki.HttpApiV2.Models.OzWebhookEventEnvelope<Ozeki.HttpApiV2.Models.OzMessageReceivedPayload> CreateMessageReceivedEnvelope(
        Ozeki.OzMessageDeliveryTask task, string username, OzC user = null, string dataDir = null)
    {
        ArgumentNullException.ThrowIfNull(task, nameof(task));
        var msg = task.Message;
        var messageId = string.IsNullOrWhiteSpace(msg.ID) ? task.ID : msg.ID;
        var eventOccurredAt = DateTimeOffset.Now;
        var receivedAt = ToDateTimeOffset(
            msg.ReceivedDate > DateTime.MinValue ? msg.ReceivedDate : msg.CreateDate,
            eventOccurredAt);

        var msgType = ResolveMessageType(msg);
        // The data directory is used only to resolve stored media URLs for MMS attachments.
        var details = ExtractPayloadDetails(msg, msgType, user, dataDir ?? Ozeki.ZenbeNex.DataDir);

        var payload = new Ozeki.HttpApiV2.Models.OzMessageReceivedPayload(
            MessageId: messageId,
            From: msg.FromAddress,
            To: msg.ToAddress ?? string.Empty,
            Type: msgType,
            Subject: details.Subject,
            Content: details.Content,
            HexContent: details.HexContent,
            UserDataHeader: details.UserDataHeader,
            DataCoding: details.DataCoding,
            Media: details.Media,
            CreatedAt: receivedAt);

        return new Ozeki.HttpApiV2.Models.OzWebhookEventEnvelope<Ozeki.HttpApiV2.Models.OzMessageReceivedPayload>(
            EventId: Guid.NewGuid().ToString(),
            Time: receivedAt,
            Type: MessageReceivedEventType,
            User: username ?? string.Empty,
            Payload: payload);
    }

    /// <summary>
    /// Creates a message ready for delivery. The spec's offsets are converted to the machine's
    /// local wall-clock time. ToDateTimeOffset reverses this with the local offset: for example,
    /// 12:00+02:00 on a UTC machine is stored as 10:00 and read back as 10:00+00:00, which is the
    /// same instant.
    /// </summary>
    public static Ozeki.OzMessageDeliveryTask CreateDeliveryTask(
        OzValidatedDispatchSpec spec)
    {
        var msg = new OzMessage
        {
            FromAddress = spec.From ?? string.Empty,
            ToAddress = spec.To,
            CreateDate = spec.CreatedAt.LocalDateTime,
            TimeToSend = spec.ScheduledAt.LocalDateTime,
            ValidUntil = spec.ExpiresAt.LocalDateTime
        };

        ConfigureMessagePayload(msg, spec);

        if (!string.IsNullOrWhiteSpace(spec.WebhookUrl))
        {
            msg.Tags.AddTag(WebhookUrlTagName, spec.WebhookUrl);
        }

        return new Ozeki.OzMessageDeliveryTask(msg);
    }

    private static void ConfigureMessagePayload(OzMessage msg, OzValidatedDispatchSpec spec)
    {
        // Type matching is case-insensitive. Null, "text", and any other value fall through to a
        // plain text message.
        if (string.Equals(spec.Type, BinaryMessageType, StringComparison.OrdinalIgnoreCase))
        {
            ConfigureBinaryMessage(msg, spec);
        }
        else if (string.Equals(spec.Type, MediaMessageType, StringComparison.OrdinalIgnoreCase))
        {
            ConfigureMmsMessage(msg, spec);
        }
        else
        {
            ConfigureTextMessage(msg, spec);
        }
    }

    /// <summary>
    /// Stores a binary SMS as an XML document in Text and also as separate TP_* tags. Reading it
    /// back uses only the tags, so both must stay consistent.
    /// </summary>
    private static void ConfigureBinaryMessage(OzMessage msg, OzValidatedDispatchSpec spec)
    {
        var dcs = spec.DataCoding ?? DefaultBinaryDcs;
        // The data coding is written as uppercase hex with at least two digits: 4 becomes "04" and
        // 245 becomes "F5". ExtractBinaryPayloadDetails parses it back as hex.
        var dcsHex = dcs.ToString("X2");
        var pid = DefaultBinaryPid;
        var udh = spec.UserDataHeader ?? string.Empty;
        var ud = spec.HexContent ?? string.Empty;

        msg.Text = $"<sms><pid>{pid}</pid><dcs>{dcsHex}</dcs><udh>{udh}</udh><ud>{ud}</ud></sms>";
        msg.Tags.AddTag("Type", BinaryTag);
        msg.Tags.AddTag("SMSClass", BinaryClassTag);
        msg.Tags.AddTag("TP_PID", pid);
        msg.Tags.AddTag("TP_DCS", dcsHex);
        msg.Tags.AddTag("TP_UDH", udh);
        msg.Tags.AddTag("TP_UD", ud);
    }

    /// <summary>
    /// The MMS XML in Text carries the subject, text and attachments. The MMS_* tags duplicate them
    /// so ExtractMmsPayloadDetails can rebuild the payload. A blank subject or content is left out
    /// of both.
    /// </summary>
    private static void ConfigureMmsMessage(OzMessage msg, OzValidatedDispatchSpec spec)
    {
        msg.Text = BuildMmsXml(spec.Subject, spec.Content, spec.Media);
        msg.Tags.AddTag("Type", MmsTag);
        msg.Tags.AddTag("SMSClass", MmsClassTag);

        if (!string.IsNullOrWhiteSpace(spec.Subject))
        {
            msg.Tags.AddTag("MMS_Subject", spec.Subject);
        }

        if (!string.IsNullOrWhiteSpace(spec.Content))
        {
            msg.Tags.AddTag("MMS_MessageText", spec.Content);
        }

        if (spec.Media is { Count: > 0 })
        {
            AddMmsAttachmentTags(msg, spec.Media);
        }
    }

    /// <summary>
    /// Writes tags by zero-based position. For example, two items give "MMS_Attachment_0" and
    /// "MMS_Attachment_1", each holding the URL, with optional "_FileName", "_Caption" and
    /// "_ContentType" suffixes. The URL tag is always written, as an empty string when null.
    /// </summary>
    private static void AddMmsAttachmentTags(OzMessage msg, IReadOnlyList<Ozeki.HttpApiV2.Models.OzMediaAttachment> media)
    {
        for (var i = 0; i < media.Count; i++)
        {
            var item = media[i];
            var prefix = $"MMS_Attachment_{i}";
            msg.Tags.AddTag(prefix, item.Url ?? string.Empty);

            if (!string.IsNullOrWhiteSpace(item.Filename))
            {
                msg.Tags.AddTag($"{prefix}_FileName", item.Filename);
            }

            if (!string.IsNullOrWhiteSpace(item.Caption))
            {
                msg.Tags.AddTag($"{prefix}_Caption", item.Caption);
            }

            if (!string.IsNullOrWhiteSpace(item.ContentType))
            {
                msg.Tags.AddTag($"{prefix}_ContentType", item.ContentType);
            }
        }
    }

    /// <summary>
    /// Builds the MMS XML in a fixed order: subject, then messagetext, then attachments. Each
    /// element appears only when present, so with everything blank the result is an empty MMS
    /// element. XElement escapes the text values, and SaveOptions.None produces indented output.
    /// </summary>
    private static string BuildMmsXml(
        string subject,
        string content,
        IReadOnlyList<Ozeki.HttpApiV2.Models.OzMediaAttachment> media)
    {
        var root = new System.Xml.Linq.XElement("MMS");

        if (!string.IsNullOrWhiteSpace(subject))
        {
            root.Add(new System.Xml.Linq.XElement("subject", subject));
        }

        if (!string.IsNullOrWhiteSpace(content))
        {
            root.Add(new System.Xml.Linq.XElement("messagetext", content));
        }

        if (media is { Count: > 0 })
        {
            var attachments = new System.Xml.Linq.XElement("attachments");

            foreach (var item in media)
            {
                attachments.Add(CreateAttachmentElement(item));
            }

            root.Add(attachments);
        }

        return root.ToString(System.Xml.Linq.SaveOptions.None);
    }

    private static System.Xml.Linq.XElement CreateAttachmentElement(
        Ozeki.HttpApiV2.Models.OzMediaAttachment item)
    {
        // The url child is always present, as an empty string when null. Filename, caption and
        // contenttype follow in that order, each only when non-blank.
        var element = new System.Xml.Linq.XElement(
            "attachment",
            new System.Xml.Linq.XElement("url", item.Url ?? string.Empty));
        if (!string.IsNullOrWhiteSpace(item.Filename))
        {
            element.Add(new System.Xml.Linq.XElement("filename", item.Filename));
        }

        if (!string.IsNullOrWhiteSpace(item.Caption))
        {
            element.Add(new System.Xml.Linq.XElement("caption", item.Caption));
        }

        if (!string.IsNullOrWhiteSpace(item.ContentType))
        {
            element.Add(new System.Xml.Linq.XElement("contenttype", item.ContentType));
        }

        return element;
    }

    /// <summary>
    /// A text message gets no "SMSClass" tag, so ResolveMessageType reports it as "text" by
    /// default.
    /// </summary>
    private static void ConfigureTextMessage(OzMessage msg, OzValidatedDispatchSpec spec)
    {
        msg.Text = spec.Content;
        msg.Tags.AddTag("Type", TextTag);
    }

    /// <summary>
    /// Builds the status-change webhook envelope. Its Time is the current moment. The payload's
    /// UpdatedAt comes from the report dates, falling back to CreateDate and then to the current
    /// time.
    /// </summary>
    public static Ozeki.HttpApiV2.Models.OzWebhookEventEnvelope<Ozeki.HttpApiV2.Models.OzMessageStatusUpdatedPayload> CreateStatusUpdatedEnvelope(
        Ozeki.OzMessageDeliveryTask task, Ozeki.HttpApiV2.Models.OzMessageFolder targetFolder, string username)
    {
        ArgumentNullException.ThrowIfNull(task, nameof(task));
        var msg = task.Message;
        var messageId = string.IsNullOrWhiteSpace(msg.ID) ? task.ID : msg.ID;
        var eventOccurredAt = DateTimeOffset.Now;

        var effectiveTimestamp = ToDateTimeOffset(
            msg.CreateDate,
            eventOccurredAt);

        var info = ResolveDeliveryStatus(msg, targetFolder, effectiveTimestamp);

        var payload = new Ozeki.HttpApiV2.Models.OzMessageStatusUpdatedPayload(
            MessageId: messageId,
            Folder: targetFolder.ToApiName(),
            Status: info.Status,
            StatusDescription: info.StatusDescription,
            UpdatedAt: info.UpdatedAt);

        return new Ozeki.HttpApiV2.Models.OzWebhookEventEnvelope<Ozeki.HttpApiV2.Models.OzMessageStatusUpdatedPayload>(
            EventId: Guid.NewGuid().ToString(),
            Time: eventOccurredAt,
            Type: StatusUpdatedEventType,
            User: username ?? string.Empty,
            Payload: payload);
    }

    /// <summary>
    /// Echoes the accepted spec back as a queued response. The folder is Postponed only when
    /// ScheduledAt is strictly later than CreatedAt; equal times give Outbox. The status is always
    /// queued, with UpdatedAt set to CreatedAt. MessageId reads the message ID directly, without
    /// falling back to the task ID.
    /// </summary>
    public static Ozeki.HttpApiV2.Models.OzMessageResponse ToQueuedMessageResponse(
        Ozeki.OzMessageDeliveryTask task, OzValidatedDispatchSpec spec, OzC user = null, string dataDir = null)
    {
        ArgumentNullException.ThrowIfNull(task, nameof(task));
        var folder = spec.ScheduledAt > spec.CreatedAt
            ? Ozeki.HttpApiV2.Models.OzMessageFolder.Postponed
            : Ozeki.HttpApiV2.Models.OzMessageFolder.Outbox;

        var responseMedia = TransformAttachmentsForResponse(spec.Media, dataDir ?? Ozeki.ZenbeNex.DataDir, user);

        return new Ozeki.HttpApiV2.Models.OzMessageResponse(
            ClientReference: spec.ClientReference,
            MessageId: task.Message.ID,
            Folder: folder.ToApiName(),
            From: spec.From,
            To: spec.To,
            Type: spec.Type,
            Subject: spec.Subject,
            Content: spec.Content,
            HexContent: spec.HexContent,
            UserDataHeader: spec.UserDataHeader,
            DataCoding: spec.DataCoding,
            Media: responseMedia,
            Status: QueuedStatus,
            StatusDescription: QueuedStatusDescription,
            UpdatedAt: spec.CreatedAt,
            CreatedAt: spec.CreatedAt,
            ScheduledAt: spec.ScheduledAt,
            ExpiresAt: spec.ExpiresAt);
    }

    /// <summary>
    /// Returns null, not an empty list, when there is no media. Order is preserved, each URL is
    /// rewritten through OzMediaPathResolver, and Hash is always null.
    /// </summary>
    private static IReadOnlyList<Ozeki.HttpApiV2.Models.OzMediaAttachment> TransformAttachmentsForResponse(
        IReadOnlyList<Ozeki.HttpApiV2.Models.OzMediaAttachment> media, string dataDir, OzC user)
    {
        if (media is null || media.Count == 0) return null;

        var transformed = new List<Ozeki.HttpApiV2.Models.OzMediaAttachment>(media.Count);
        foreach (var item in media)
        {
            var resolved = OzMediaPathResolver.TransformStoredMediaUrl(item.Url, dataDir, user);
            transformed.Add(new Ozeki.HttpApiV2.Models.OzMediaAttachment(
                Url: resolved.Url,
                Filename: item.Filename,
                Caption: item.Caption,
                ContentType: item.ContentType,
                Hash: null
            ));
        }
        return transformed;
    }

    /// <summary>
    /// Dispatches on the resolved type. Anything that is neither binary nor media is treated as
    /// text and yields only Content, taken from msg.Text.
    /// </summary>
    private static OzExtractedPayload ExtractPayloadDetails(OzMessage msg, string msgType, OzC user, string dataDir)
    {
        if (string.Equals(msgType, BinaryMessageType, StringComparison.OrdinalIgnoreCase))
        {
            return ExtractBinaryPayloadDetails(msg);
        }

        if (string.Equals(msgType, MediaMessageType, StringComparison.OrdinalIgnoreCase))
        {
            return ExtractMmsPayloadDetails(msg, user, dataDir);
        }

        return new OzExtractedPayload(null, msg.Text, null, null, null, null);
    }

    /// <summary>
    /// Reads the binary fields from tags, not from the XML in Text. A blank UDH becomes null, but
    /// TP_UD is returned as stored. DCS is parsed as hex, so "F5" gives 245; a missing or
    /// unparsable value gives 4.
    /// </summary>
    private static OzExtractedPayload ExtractBinaryPayloadDetails(OzMessage msg)
    {
        var hexContent = msg.Tags?.GetTag("TP_UD");
        var udh = msg.Tags?.GetTag("TP_UDH");
        var normalizedUdh = string.IsNullOrWhiteSpace(udh) ? null : udh;
        var dataCoding = int.TryParse(msg.Tags?.GetTag("TP_DCS"), System.Globalization.NumberStyles.HexNumber, null, out var parsedDcs)
            ? parsedDcs
            : DefaultBinaryDcs;

        return new OzExtractedPayload(null, null, hexContent, normalizedUdh, dataCoding, null);
    }

    private static OzExtractedPayload ExtractMmsPayloadDetails(OzMessage msg, OzC user, string dataDir)
    {
        var subject = GetOptionalTag(msg, "MMS_Subject");
        var content = GetOptionalTag(msg, "MMS_MessageText");
        var media = ExtractMmsAttachments(msg, user, dataDir);

        return new OzExtractedPayload(subject, content, null, null, null, media);
    }

    /// <summary>
    /// Probes MMS_Attachment_0, MMS_Attachment_1 and so on, stopping at the first index whose URL
    /// tag is missing or blank. Any later indexes are not read. Returns null when nothing is found.
    /// </summary>
    private static IReadOnlyList<Ozeki.HttpApiV2.Models.OzMediaAttachment> ExtractMmsAttachments(
        OzMessage msg, OzC user, string dataDir)
    {
        var attachments = new List<Ozeki.HttpApiV2.Models.OzMediaAttachment>();
        var index = 0;

        while (true)
        {
            var prefix = $"MMS_Attachment_{index}";
            var rawUrl = GetOptionalTag(msg, prefix);

            if (rawUrl is null)
            {
                break;
            }

            var resolved = OzMediaPathResolver.TransformStoredMediaUrl(rawUrl, dataDir, user);
            var filename = GetOptionalTag(msg, $"{prefix}_FileName");
            var caption = GetOptionalTag(msg, $"{prefix}_Caption");
            var contentType = GetOptionalTag(msg, $"{prefix}_ContentType");

            attachments.Add(new Ozeki.HttpApiV2.Models.OzMediaAttachment(
                Url: resolved.Url,
                Filename: filename,
                Caption: caption,
                ContentType: contentType,
                Hash: null));

            index++;
        }

        return attachments.Count > 0 ? attachments : null;
    }

    /// <summary>
    /// Treats a null Tags collection, a missing tag, an empty value or a whitespace-only value all
    /// as null.
    /// </summary>
    private static string GetOptionalTag(OzMessage msg, string tagName)
    {
        var value = msg.Tags?.GetTag(tagName);
        return string.IsNullOrWhiteSpace(value) ? null : value;
    }

    /// <summary>
    /// Picks a projection from the effective view. StatusOnly and Full get their own mappers, and
    /// every other value maps to Basic. The data directory is needed only by Full, to resolve media
    /// URLs.
    /// </summary>
    public static Ozeki.HttpApiV2.Models.OzMessageResponse ToMessageResponse(
        OzMessageDeliveryTask task,
        Ozeki.HttpApiV2.Models.OzMessageFolder folder,
        Ozeki.HttpApiV2.Domain.OzMessageView view = Ozeki.HttpApiV2.Domain.OzMessageView.Basic,
        OzC user = null,
        string dataDir = null)
    {
        ArgumentNullException.ThrowIfNull(task, nameof(task));

        var messageId = string.IsNullOrWhiteSpace(task.Message.ID) ? task.ID : task.Message.ID;
        var effectiveView = view.ResolveEffectiveView();

        return effectiveView switch
        {
            Ozeki.HttpApiV2.Domain.OzMessageView.StatusOnly => MapStatusOnlyResponse(task, folder, messageId),
            Ozeki.HttpApiV2.Domain.OzMessageView.Full => MapFullResponse(task, folder, messageId, user, dataDir ?? Ozeki.ZenbeNex.DataDir),
            _ => MapBasicResponse(task, folder, messageId)
        };
    }

    private static Ozeki.HttpApiV2.Models.OzMessageResponse MapStatusOnlyResponse(
        OzMessageDeliveryTask task,
        Ozeki.HttpApiV2.Models.OzMessageFolder folder,
        string messageId)
    {
        // For folders without an outgoing status, only the message ID is returned and every other
        // field is null.
        if (!folder.IsOutgoingWithStatus())
        {
            return new Ozeki.HttpApiV2.Models.OzMessageResponse(
                ClientReference: null, MessageId: messageId, Folder: null,
                From: null, To: null, Type: null, Subject: null, Content: null,
                HexContent: null, UserDataHeader: null, DataCoding: null,
                Media: null, Status: null, StatusDescription: null,
                UpdatedAt: null, CreatedAt: null, ScheduledAt: null, ExpiresAt: null);
        }

        var createdAt = ToDateTimeOffset(task.Message.CreateDate, DateTimeOffset.Now);
        var status = ResolveDeliveryStatus(task.Message, folder, createdAt);

        // Even when a status is available, Folder and all content and timing fields stay null, so
        // only the status fields are filled.
        return new Ozeki.HttpApiV2.Models.OzMessageResponse(
            ClientReference: null, MessageId: messageId, Folder: null,
            From: null, To: null, Type: null, Subject: null, Content: null,
            HexContent: null, UserDataHeader: null, DataCoding: null,
            Media: null,
            Status: status.Status,
            StatusDescription: status.StatusDescription,
            UpdatedAt: status.UpdatedAt,
            CreatedAt: null, ScheduledAt: null, ExpiresAt: null);
    }

    /// <summary>
    /// Basic view: addressing, type, folder and times, but no content.
    /// </summary>
    private static Ozeki.HttpApiV2.Models.OzMessageResponse MapBasicResponse(
        OzMessageDeliveryTask task,
        Ozeki.HttpApiV2.Models.OzMessageFolder folder,
        string messageId)
    {
        var msg = task.Message;
        // Times cascade. Creation falls back to now, the send time falls back to creation, and
        // expiry falls back to the send time plus 7 days. For example, with CreateDate at 10:00
        // and both others unset, the message is scheduled at 10:00 and expires 7 days later at
        // 10:00.
        var createdAt = ToDateTimeOffset(msg.CreateDate, DateTimeOffset.Now);
        var sendAt    = ToDateTimeOffset(msg.TimeToSend, createdAt);
        var expiresAt = ToDateTimeOffset(msg.ValidUntil, sendAt.AddDays(7));
        var msgType   = ResolveMessageType(msg);

        var status = folder.IsOutgoingWithStatus()
            ? ResolveDeliveryStatus(msg, folder, createdAt)
            : (OzDeliveryStatusMetadata?)null;

        return new Ozeki.HttpApiV2.Models.OzMessageResponse(
            ClientReference: null,
            MessageId: messageId,
            Folder: folder.ToApiName(),
            From: msg.FromAddress,
            To: msg.ToAddress ?? string.Empty,
            Type: msgType,
            Subject: null, Content: null, HexContent: null,
            UserDataHeader: null, DataCoding: null, Media: null,
            Status: status?.Status,
            StatusDescription: status?.StatusDescription,
            UpdatedAt: status?.UpdatedAt,
            CreatedAt: createdAt,
            ScheduledAt:    sendAt,
            ExpiresAt: expiresAt);
    }

    /// <summary>
    /// Full view: the same times and status as Basic, plus subject, content, binary fields and
    /// media from ExtractPayloadDetails.
    /// </summary>
    private static Ozeki.HttpApiV2.Models.OzMessageResponse MapFullResponse(
        OzMessageDeliveryTask task,
        Ozeki.HttpApiV2.Models.OzMessageFolder folder,
        string messageId,
        OzC user,
        string dataDir)
    {
        var msg = task.Message;
        var createdAt = ToDateTimeOffset(msg.CreateDate, DateTimeOffset.Now);
        var sendAt    = ToDateTimeOffset(msg.TimeToSend, createdAt);
        var expiresAt = ToDateTimeOffset(msg.ValidUntil, sendAt.AddDays(7));
        var msgType   = ResolveMessageType(msg);

        var details = ExtractPayloadDetails(msg, msgType, user, dataDir);

        var status = folder.IsOutgoingWithStatus()
            ? ResolveDeliveryStatus(msg, folder, createdAt)
            : (OzDeliveryStatusMetadata?)null;

        return new Ozeki.HttpApiV2.Models.OzMessageResponse(
            ClientReference: null,
            MessageId: messageId,
            Folder: folder.ToApiName(),
            From: msg.FromAddress,
            To: msg.ToAddress ?? string.Empty,
            Type: msgType,
            Subject: details.Subject,
            Content: details.Content,
            HexContent: details.HexContent,
            UserDataHeader: details.UserDataHeader,
            DataCoding: details.DataCoding,
            Media: details.Media,
            Status: status?.Status,
            StatusDescription: status?.StatusDescription,
            UpdatedAt: status?.UpdatedAt,
            CreatedAt: createdAt,
            ScheduledAt:    sendAt,
            ExpiresAt: expiresAt);
    }

    /// <summary>
    /// Only "SMSClass" is consulted, compared case-insensitively. A null Tags collection or an
    /// unknown class yields "text".
    /// </summary>
    private static string ResolveMessageType(OzMessage msg)
    {
        var smsClass = msg.Tags?.GetTag("SMSClass");

        if (string.Equals(smsClass, BinaryClassTag, StringComparison.OrdinalIgnoreCase))
        {
            return BinaryMessageType;
        }

        if (string.Equals(smsClass, MmsClassTag, StringComparison.OrdinalIgnoreCase))
        {
            return MediaMessageType;
        }

        return DefaultMessageType;
    }

    /// <summary>
    /// Maps the delivery state to an API status. Submit states use SubmitReport, delivery states
    /// use DeliveryReport, and Viewed uses ViewReport. Any unlisted state reports queued, dated at
    /// createdAt.
    /// </summary>
    private static OzDeliveryStatusMetadata ResolveDeliveryStatus(
        OzMessage msg, Ozeki.HttpApiV2.Models.OzMessageFolder folder, DateTimeOffset createdAt)
    {
        return msg.DeliveryStatus switch
        {
            OzMessageDeliveryStatus.NotYetSubmitted => ResolveNotYetSubmitted(msg, folder, createdAt),
            OzMessageDeliveryStatus.Submitted         => CreateSubmitStatus(msg, "submitted", "Submitted", createdAt),
            OzMessageDeliveryStatus.PartiallySubmitted => CreateSubmitStatus(msg, "partiallysubmitted", "Partially submitted", createdAt),
            OzMessageDeliveryStatus.SubmitFailed => CreateSubmitStatus(msg, "submitfailed", "Submit failed", createdAt),
            OzMessageDeliveryStatus.Delivered         => CreateDeliveryStatus(msg, "delivered", "Delivered", createdAt),
            OzMessageDeliveryStatus.PartiallyDelivered => CreateDeliveryStatus(msg, "partiallydelivered", "Partially delivered", createdAt),
            OzMessageDeliveryStatus.DeliveryFailed => CreateDeliveryStatus(msg, "deliveryfailed", "Delivery failed", createdAt),
            OzMessageDeliveryStatus.Viewed            => CreateViewStatus(msg, createdAt),
            _ => new OzDeliveryStatusMetadata(QueuedStatus, QueuedStatusDescription, createdAt)
        };
    }

    /// <summary>
    /// A not-yet-submitted message in the NotSent folder is reported as rejected, with details from
    /// the submit report. In any other folder it is still queued.
    /// </summary>
    private static OzDeliveryStatusMetadata ResolveNotYetSubmitted(
        OzMessage msg, Ozeki.HttpApiV2.Models.OzMessageFolder folder, DateTimeOffset createdAt)
    {
        if (folder == Ozeki.HttpApiV2.Models.OzMessageFolder.NotSent)
        {
            return CreateSubmitStatus(msg, "rejected", "Rejected", createdAt);
        }

        return new OzDeliveryStatusMetadata(QueuedStatus, QueuedStatusDescription, createdAt);
    }

    /// <summary>
    /// The description is the report's StatusMessage when non-blank, otherwise the default. The
    /// date is SubmitResultDate when set, otherwise SubmittedOrFailedDate, otherwise fallbackDate.
    /// When the report is null, the lifted comparison is false, so the message date is used.
    /// </summary>
    private static OzDeliveryStatusMetadata CreateSubmitStatus(
        OzMessage msg, string status, string defaultDesc, DateTimeOffset fallbackDate)
    {
        var report = msg.SubmitReport;
        var message = !string.IsNullOrWhiteSpace(report?.StatusMessage) ? report.StatusMessage : defaultDesc;
        var date = report?.SubmitResultDate > DateTime.MinValue ? report.SubmitResultDate : msg.SubmittedOrFailedDate;

        return new OzDeliveryStatusMetadata(status, message, ToDateTimeOffset(date, fallbackDate));
    }

    /// <summary>
    /// Follows the same rules as CreateSubmitStatus, but reads DeliveryReport and its DeliveryDate.
    /// </summary>
    private static OzDeliveryStatusMetadata CreateDeliveryStatus(
        OzMessage msg, string status, string defaultDesc, DateTimeOffset fallbackDate)
    {
        var report = msg.DeliveryReport;
        var message = !string.IsNullOrWhiteSpace(report?.StatusMessage) ? report.StatusMessage : defaultDesc;
        var date = report?.DeliveryDate > DateTime.MinValue ? report.DeliveryDate : msg.SubmittedOrFailedDate;

        return new OzDeliveryStatusMetadata(status, message, ToDateTimeOffset(date, fallbackDate));
    }

    /// <summary>
    /// Without a view report, the description is "Viewed" and the date becomes MinValue, which
    /// ToDateTimeOffset turns into fallbackDate.
    /// </summary>
    private static OzDeliveryStatusMetadata CreateViewStatus(OzMessage msg, DateTimeOffset fallbackDate)
    {
        var report = msg.ViewReport;
        var message = report?.ToString() ?? "Viewed";
        var date = report?.DateTimeOfView ?? DateTime.MinValue;

        return new OzDeliveryStatusMetadata("viewed", message, ToDateTimeOffset(date, fallbackDate));
    }

    /// <summary>
    /// DateTime.MinValue and MaxValue count as unset and return the fallback. Otherwise the Kind is
    /// discarded, so the value is always read as local wall-clock time. The local offset is taken
    /// for that specific date, so daylight saving is respected: on a machine at UTC+01:00, 10:00
    /// becomes 10:00+01:00.
    /// </summary>
    private static DateTimeOffset ToDateTimeOffset(DateTime dateTime, DateTimeOffset fallback)
    {
        if (dateTime <= DateTime.MinValue || dateTime >= DateTime.MaxValue)
        {
            return fallback;
        }

        var unspecified = DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified);
        var offset = TimeZoneInfo.Local.GetUtcOffset(unspecified);
        return new DateTimeOffset(unspecified, offset);
    }

    /// <summary>
    /// Carries the type-specific fields from the Extract methods. Only binary messages set
    /// HexContent, UserDataHeader and DataCoding, and only MMS sets Subject and Media. Unused
    /// fields stay null.
    /// </summary>
    private readonly record struct OzExtractedPayload(
        string Subject,
        string Content,
        string HexContent,
        string UserDataHeader,
        int? DataCoding,
        IReadOnlyList<Ozeki.HttpApiV2.Models.OzMediaAttachment> Media);
}
