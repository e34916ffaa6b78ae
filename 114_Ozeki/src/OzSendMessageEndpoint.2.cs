/*
 * Accepts a send request for a single recipient and validates it into a dispatch spec. It hands
 * the resulting delivery task to the user's Msg.Out and answers 201 with a Location header for the
 * new message. ValidateAndBuildSpec normalizes each field in turn: message type, one trimmed
 * recipient, a text or binary payload, sender, webhook URL and the schedule window. The internal
 * helpers also take optional global values and an item reference, which is put in front of error
 * messages as a bracketed prefix. Validation throws on the first bad field, so nothing reaches
 * Msg.Out unless the whole request passes.
 */
using Ozeki.HttpApiV2.Models;
using System;
using System.Collections.Generic;

namespace Ozeki;

public sealed class OzSendMessageEndpoint : IOzHttpApiV2Endpoint
{
    public OzHttpApiV2EndpointResult Execute(OzHttpApiV2Context context)
    {
        ArgumentNullException.ThrowIfNull(context);

        var sessionUser = context.User
                          ?? throw OzHttpApiV2Exception.Unauthorized("User context is not available.");

        var request = OzHttpApiV2Json.Deserialize<OzSendMessageRequest>(context.RawBody);
        var spec = ValidateAndBuildSpec(request);

        var task = OzHttpApiV2MessageMapper.CreateDeliveryTask(spec);
        sessionUser.Msg.Out([task]);

        var response = OzHttpApiV2MessageMapper.ToQueuedMessageResponse(task, spec);
        // The Location path uses the ID of the message inside the task just created.
        var extraHeaders = new Dictionary<string, string> { ["Location"] = $"/api/v2/messages/{task.Message.ID}" };
        return new OzHttpApiV2EndpointResult(
            201,
            OzHttpApiV2Json.Serialize(response),
            extraHeaders);
    }

    /// <summary>
    /// The type must be resolved first, because payload validation branches on it. The order of the
    /// remaining checks decides which error a request with several faults reports.
    /// </summary>
    public static OzValidatedDispatchSpec ValidateAndBuildSpec(OzSendMessageRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        var messageType = ValidateMessageType(request.Type);
        var recipient = ValidateRequiredRecipient(request.To);
        var (content, hexContent, userDataHeader, dataCoding) =
            ValidatePayload(messageType, request.Content, request.HexContent, request.UserDataHeader, request.DataCoding);
        var sender = ResolveSender(request.From);
        var webhookUrl = ResolveWebhookUrl(request.Webhook);
        
        // One timestamp serves both as the spec's creation time and as the default schedule.
        var globalCreatedAt = DateTimeOffset.Now;
        var (scheduledAt, expiresAt) = ResolveScheduleTimestamps(
            request.ScheduledAt,
            request.ExpiresAt,
            globalCreatedAt);

        return new OzValidatedDispatchSpec(
            sender,
            recipient,
            messageType,
            content,
            hexContent,
            userDataHeader,
            dataCoding,
            globalCreatedAt,
            scheduledAt,
            expiresAt,
            request.ClientReference,
            webhookUrl);
    }

    private static string ValidateRequiredRecipient(IReadOnlyList<string>? to)
    {
        // Null and empty lists fail alike, and a list with more than one recipient is refused.
        if (to == null || to.Count == 0)
        {
            throw OzHttpApiV2Exception.ValidationError(
                "The 'to' field is required.",
                "Provide a valid recipient phone number in the 'to' field.");
        }

        if (to.Count > 1)
        {
            throw OzHttpApiV2Exception.ValidationError(
                "The 'to' field on single-message send accepts only a single recipient.",
                "Provide a single phone number in 'to', or use '/api/v2/messages:batchSend' for multiple recipients.");
        }

        var recipient = to[0];
        if (string.IsNullOrWhiteSpace(recipient))
        {
            throw OzHttpApiV2Exception.ValidationError(
                "The 'to' field cannot be empty or whitespace.",
                "Provide a valid non-empty recipient phone number in the 'to' field.");
        }

        // The recipient is trimmed, but its format is not checked here.
        return recipient.Trim();
    }

    internal static string? ResolveWebhookUrl(
        OzWebhookConfig? itemWebhook,
        OzWebhookConfig? globalWebhook = null,
        string? itemRef = null)
    {
        // With no webhook config at either level, no URL is produced.
        if (itemWebhook == null && globalWebhook == null)
        {
            return null;
        }

        // The item's Notify wins even when it is false. A global false applies only when the item
        // leaves Notify unset, and when both are unset it defaults to true.
        var notify = itemWebhook?.Notify
                     ?? globalWebhook?.Notify
                     ?? true;

        if (!notify)
        {
            return null;
        }

        // The URL falls back field by field, so an item can set notify while inheriting the global
        // URL.
        var rawUrl = itemWebhook?.Url ?? globalWebhook?.Url;
        return ValidateWebhookUrl(rawUrl, itemRef);
    }

    private static string ValidateWebhookUrl(string? rawUrl, string? itemRef)
    {
        var prefix = FormatItemPrefix(itemRef);
        if (string.IsNullOrWhiteSpace(rawUrl))
        {
            throw OzHttpApiV2Exception.ValidationError(
                $"{prefix}The 'webhook.url' field is required when webhook notification is enabled.",
                "Provide a valid HTTP or HTTPS URL in 'webhook.url' or set 'webhook.notify' to false.");
        }

        var trimmedUrl = rawUrl.Trim();
        // The URL is checked after trimming, and the trimmed form is what is returned.
        if (!OzHttpApiV2UrlRules.IsValidHttpUrl(trimmedUrl))
        {
            throw OzHttpApiV2Exception.ValidationError(
                $"{prefix}The 'webhook.url' field '{trimmedUrl}' is not a valid absolute HTTP or HTTPS URL.",
                "Ensure 'webhook.url' is a valid absolute HTTP or HTTPS URL.");
        }

        return trimmedUrl;
    }

    internal static string ValidateMessageType(string? rawType, string? itemRef = null)
    {
        var prefix = FormatItemPrefix(itemRef);
        // A missing or blank type means text. Matching ignores case and surrounding spaces, and
        // only the lowercase names 'text' or 'binary' come back.
        if (string.IsNullOrWhiteSpace(rawType))
        {
            return "text";
        }

        var trimmedType = rawType.Trim();
        if (string.Equals(trimmedType, "text", StringComparison.OrdinalIgnoreCase))
        {
            return "text";
        }

        if (string.Equals(trimmedType, "binary", StringComparison.OrdinalIgnoreCase))
        {
            return "binary";
        }

        throw OzHttpApiV2Exception.ValidationError(
            $"{prefix}Message type '{trimmedType}' is not supported.",
            "Set 'type' to either 'text' or 'binary'.");
    }

    internal static (string? Content, string? HexContent, string? UserDataHeader, int? DataCoding)
        ValidatePayload(string messageType, string? content, string? hexContent, string? userDataHeader,
            int? dataCoding, string? itemRef = null)
    {
        // Every type other than binary is validated as text.
        if (string.Equals(messageType, "binary", StringComparison.OrdinalIgnoreCase))
        {
            return ValidateBinaryPayload(content, hexContent, userDataHeader, dataCoding, itemRef);
        }

        return ValidateTextPayload(content, hexContent, userDataHeader, dataCoding, itemRef);
    }

    private static (string Content, string? HexContent, string? UserDataHeader, int? DataCoding)
        ValidateTextPayload(string? content, string? hexContent, string? userDataHeader, int? dataCoding,
            string? itemRef)
    {
        var prefix = FormatItemPrefix(itemRef);
        // Whitespace-only content counts as missing, and valid content is returned untrimmed.
        if (string.IsNullOrWhiteSpace(content))
        {
            throw OzHttpApiV2Exception.ValidationError(
                $"{prefix}The 'content' field is required for 'text' messages.",
                "Provide non-empty text content in the 'content' field.");
        }

        // Blank hex or header strings are tolerated here, but any dataCoding value, even 0, is
        // rejected.
        if (!string.IsNullOrWhiteSpace(hexContent) ||
            !string.IsNullOrWhiteSpace(userDataHeader) ||
            dataCoding.HasValue)
        {
            throw OzHttpApiV2Exception.ValidationError(
                $"{prefix}Binary payload fields ('hexContent', 'userDataHeader', 'dataCoding') are not permitted for 'text' messages.",
                "Omit binary payload fields when sending 'text', or set 'type' to 'binary'.");
        }

        return (content, null, null, null);
    }

    private static (string? Content, string HexContent, string? UserDataHeader, int DataCoding)
        ValidateBinaryPayload(string? content, string? hexContent, string? userDataHeader, int? dataCoding,
            string? itemRef)
    {
        var prefix = FormatItemPrefix(itemRef);
        // For binary, content must be absent or blank, hexContent is required and userDataHeader
        // is optional.
        if (!string.IsNullOrWhiteSpace(content))
        {
            throw OzHttpApiV2Exception.ValidationError(
                $"{prefix}The 'content' field is not permitted for 'binary' messages.",
                "Omit the 'content' field for 'binary' messages and provide 'hexContent' instead.");
        }

        if (string.IsNullOrWhiteSpace(hexContent))
        {
            throw OzHttpApiV2Exception.ValidationError(
                $"{prefix}The 'hexContent' field is required for 'binary' messages.",
                "Provide an even-length hexadecimal string in 'hexContent'.");
        }

        var validatedHex = ValidateHexString(hexContent, "hexContent", prefix);
        var validatedUdh = !string.IsNullOrWhiteSpace(userDataHeader)
            ? ValidateHexString(userDataHeader, "userDataHeader", prefix)
            : null;

        var validatedDataCoding = ValidateDataCoding(dataCoding, prefix);

        return (null, validatedHex, validatedUdh, validatedDataCoding);
    }

    private static string ValidateHexString(string raw, string fieldName, string prefix)
    {
        // After trimming, the value is uppercased, so 'a1b2 ' becomes 'A1B2'. An odd length such
        // as 'ABC' fails even though every character is hex.
        var hex = raw.Trim().ToUpperInvariant();
        if (hex.Length % 2 != 0 || !CyneTraStrings.IsHexString(hex))
        {
            throw OzHttpApiV2Exception.ValidationError(
                $"{prefix}The '{fieldName}' field must be a valid hexadecimal string with an even number of characters.",
                $"Provide a valid hexadecimal string (0-9, A-F) with even length for '{fieldName}'.");
        }

        return hex;
    }

    private static int ValidateDataCoding(int? dataCoding, string prefix)
    {
        // When no dataCoding is given, 4 is used; given values must lie between 0 and 255.
        if (dataCoding == null)
        {
            return 4;
        }

        var code = dataCoding.Value;
        if (code is < 0 or > 255)
        {
            throw OzHttpApiV2Exception.ValidationError(
                $"{prefix}The 'dataCoding' value {dataCoding.Value} is out of range.",
                "Provide a 'dataCoding' integer value between 0 and 255.");
        }

        return dataCoding.Value;
    }

    internal static string? ResolveSender(string? itemFrom, string? globalFrom = null)
    {
        // The item's sender wins over the global one. Whitespace-only values count as absent, the
        // result is trimmed, and null is returned when neither is set.
        if (!string.IsNullOrWhiteSpace(itemFrom))
        {
            return itemFrom.Trim();
        }

        if (!string.IsNullOrWhiteSpace(globalFrom))
        {
            return globalFrom.Trim();
        }

        return null;
    }

    internal static (DateTimeOffset ScheduledAt, DateTimeOffset ExpiresAt) ResolveScheduleTimestamps(
        DateTimeOffset? scheduledAt,
        DateTimeOffset? expiresAt,
        DateTimeOffset createdAt,
        string? itemRef = null)
    {
        var prefix = FormatItemPrefix(itemRef);
        // The schedule defaults to the creation time and the expiry to seven days after the
        // schedule. With no times given and a creation time of noon, expiry is noon a week later.
        // An explicit expiry at or before the schedule throws, but a schedule in the past is not
        // rejected.
        var effectiveSchedule = scheduledAt ?? createdAt;
        var effectiveExpires = expiresAt ?? effectiveSchedule.AddDays(7);

        if (effectiveExpires <= effectiveSchedule)
        {
            throw OzHttpApiV2Exception.ValidationError(
                $"{prefix}'expiresAt' ({effectiveExpires:O}) must be strictly later than 'scheduledAt' ({effectiveSchedule:O}).",
                "Ensure the expiration timestamp is later than the scheduled dispatch timestamp.");
        }

        return (effectiveSchedule, effectiveExpires);
    }

    internal static string FormatItemPrefix(string? itemRef)
    {
        // An itemRef of 'a1' gives the prefix '[a1] ', and a blank or null reference gives none.
        return string.IsNullOrWhiteSpace(itemRef) ? string.Empty : $"[{itemRef}] ";
    }
}
