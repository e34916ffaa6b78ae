/*
 * Turns a batch send request into queued outbound messages. Each item is validated and expanded
 * into one dispatch spec per recipient, with null item fields filled from the batch globals.
 * Delivery tasks are created only after the whole spec list is built, and all of them go to the
 * user's outbound queue in one Out call. Validation throws on the first bad item, so one invalid
 * item rejects the batch and nothing is queued. Type, payload, sender, webhook and schedule checks
 * reuse the single-send endpoint's static helpers, so both endpoints apply the same rules.
 */
using Ozeki.HttpApiV2.Domain;
using Ozeki.HttpApiV2.Models;

namespace Ozeki;

/// <summary>
/// Implements <c>POST /api/v2/messages:batch</c>.
/// Accepts a batch of message objects, expands multi-recipient messages into
/// separate dispatch items, validates all of them, and enqueues them in a single call.
/// </summary>
public sealed class OzBatchSendMessagesEndpoint : IOzHttpApiV2Endpoint
{
    public OzHttpApiV2EndpointResult Execute(OzHttpApiV2Context context)
    {
        ArgumentNullException.ThrowIfNull(context);

        OzC user =
            context.User ?? throw OzHttpApiV2Exception.Unauthorized(
                "User context is not available.");

        var request = OzHttpApiV2Json.Deserialize<OzBatchSendMessagesRequest>(context.RawBody);
        // All validation finishes here; tasks are created only once every item has passed.
        List<OzValidatedDispatchSpec> validatedSpecs = ValidateAndExpandBatch(request);
        var queuedTasks = new List<OzMessageDeliveryTask>(validatedSpecs.Count);
        var responses = new List<OzMessageResponse>(validatedSpecs.Count);

        foreach (OzValidatedDispatchSpec spec in validatedSpecs)
        {
            OzMessageDeliveryTask task = OzHttpApiV2MessageMapper.CreateDeliveryTask(spec);
            queuedTasks.Add(task);
            // Each response is built from its task and spec, so responses line up one-to-one and
            // in order with the queued tasks.
            responses.Add(OzHttpApiV2MessageMapper.ToQueuedMessageResponse(task, spec));
        }

        // All tasks are enqueued in one call after the loop. For example, two items with 3 and 1
        // recipients yield four tasks here.
        user.Msg.Out(queuedTasks.ToArray());

        var response = new OzBatchSendMessagesResponse(responses);

        return new OzHttpApiV2EndpointResult(
            StatusCode: 202,
            Body: OzHttpApiV2Json.Serialize(response));
    }

    /// <summary>
    /// Validates each item in the batch and expands multi-recipient messages
    /// into separate dispatch descriptors — one per recipient.
    /// </summary>
    private static List<OzValidatedDispatchSpec> ValidateAndExpandBatch(
        OzBatchSendMessagesRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        // A null or empty messages array is rejected up front; null elements inside the array are
        // caught later, per item.
        if (request.Messages is null || request.Messages.Count == 0)
        {
            throw OzHttpApiV2Exception.ValidationError(
                "The 'messages' array is required and must contain at least one item.",
                "Provide an array containing 1 to 100 message items in 'messages'.");
        }

        // One timestamp is taken for the whole batch, so every expanded spec shares the same
        // creation time and schedules are resolved against it.
        DateTimeOffset createdAt = DateTimeOffset.Now;
        List<OzValidatedDispatchSpec> validatedSpecs = [];

        for (int index = 0; index < request.Messages.Count; index++)
        {
            ExpandMessageItem(
                item: request.Messages[index],
                globals: request.Globals,
                createdAt: createdAt,
                index: index,
                output: validatedSpecs);
        }

        return validatedSpecs;
    }

    /// <summary>
    /// Validates a single batch message item and appends one dispatch
    /// descriptor per recipient to <paramref name="output"/>.
    /// Fields absent in <paramref name="item"/> are inherited from
    /// <paramref name="globals"/> before validation runs.
    /// </summary>
    private static void ExpandMessageItem(
        OzSendMessageRequest item,
        OzBatchGlobals? globals,
        DateTimeOffset createdAt,
        int index,
        List<OzValidatedDispatchSpec> output)
    {
        // The label is resolved before the null check and tolerates a null item, so even the
        // null-item error names the item by position.
        string itemLabel = ResolveItemLabel(item, index);

        if (item is null)
        {
            throw OzHttpApiV2Exception.ValidationError(
                $"[{itemLabel}] Batch message item cannot be null.",
                "Ensure each element in 'messages' array is a valid non-null message object.");
        }

        IReadOnlyList<string> recipients = ValidateBatchRecipients(item.To, itemLabel);
        // Item values win over globals through ??, so only a null item field inherits. An empty
        // string set on the item still overrides the global value.
        string type = OzSendMessageEndpoint.ValidateMessageType(item.Type ?? globals?.Type, itemLabel);

        (string? content, string? hexContent, string? udh, int? dataCoding) =
            OzSendMessageEndpoint.ValidatePayload(
                type,
                item.Content ?? globals?.Content,
                item.HexContent ?? globals?.HexContent,
                item.UserDataHeader ?? globals?.UserDataHeader,
                item.DataCoding ?? globals?.DataCoding,
                itemLabel);

        // Item and global values for sender and webhook are passed as separate arguments, so their
        // precedence is decided inside the shared helpers.
        string sender = OzSendMessageEndpoint.ResolveSender(item.From, globals?.From);
        string? webhookUrl = OzSendMessageEndpoint.ResolveWebhookUrl(item.Webhook, globals?.Webhook, itemLabel);

        (DateTimeOffset scheduledAt, DateTimeOffset expiresAt) = OzSendMessageEndpoint.ResolveScheduleTimestamps(
            item.ScheduledAt ?? globals?.ScheduledAt,
            item.ExpiresAt ?? globals?.ExpiresAt,
            createdAt,
            itemLabel);

        // Each recipient gets its own spec with identical payload and schedule. Duplicate numbers
        // in 'to' are not merged and yield duplicate specs. ClientReference comes from the item
        // only, never from globals.
        foreach (string recipient in recipients)
        {
            output.Add(CreateSpec(
                sender, recipient, type, content, hexContent, udh, dataCoding,
                createdAt, scheduledAt, expiresAt, item.ClientReference, webhookUrl));
        }
    }

    private static OzValidatedDispatchSpec CreateSpec(
        string sender,
        string recipient,
        string type,
        string? content,
        string? hexContent,
        string? udh,
        int? dataCoding,
        DateTimeOffset createdAt,
        DateTimeOffset scheduledAt,
        DateTimeOffset expiresAt,
        string? clientReference,
        string? webhookUrl) =>
        new(sender, recipient, type, content, hexContent, udh, dataCoding,
            createdAt, scheduledAt, expiresAt, clientReference, webhookUrl);

    private static IReadOnlyList<string> ValidateBatchRecipients(
        IReadOnlyList<string>? recipients,
        string itemLabel)
    {
        // Only null or empty lists are rejected here; individual numbers are not checked at this
        // point.
        if (recipients is null || recipients.Count == 0)
        {
            throw OzHttpApiV2Exception.ValidationError(
                $"[{itemLabel}] Each batch message item must specify at least one recipient in 'to'.",
                "Provide a recipient phone number or array of phone numbers in 'to'.");
        }

        return recipients;
    }

    /// <summary>
    /// A non-blank ClientReference is used as the label; otherwise the position is used, e.g.
    /// "messages[2]" for the third item.
    /// </summary>
    private static string ResolveItemLabel(OzSendMessageRequest? item, int index) =>
        string.IsNullOrWhiteSpace(item?.ClientReference)
            ? $"messages[{index}]"
            : item.ClientReference;
}
