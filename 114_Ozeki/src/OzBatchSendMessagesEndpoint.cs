/*
 * Turns a JSON batch of message items into one delivery task per recipient and submits them
 * together. Execute deserializes the body, and ValidateAndExpandBatch checks the item count before
 * walking the items. ExpandMessageItem lays each item's fields over the optional globals,
 * validates them with the single-send endpoint's helpers and emits one spec per recipient. Only
 * after every item passes does Execute map the specs to tasks and responses and hand the whole
 * array to user.Msg.Out, so a validation exception on any item leaves nothing queued.
 */
using Ozeki.HttpApiV2.Domain;
using Ozeki.HttpApiV2.Models;

namespace Ozeki;

/// <summary>
/// The endpoint prepares one delivery task per recipient and queues them all in Ozeki 8. Invalid batches
/// are rejected before any queued actions so the caller receives a deterministic outcome instead of a
/// mixed set of background failures.
/// </summary>
public sealed class OzBatchSendMessagesEndpoint : IOzHttpApiV2Endpoint
{
    /// <summary>
    /// Limits items in 'messages', not recipients: an item with three 'to' entries expands to three
    /// tasks, so 100 items can produce far more than 100 tasks.
    /// </summary>
    private const int MaxBatchMessages = 100;

    /// <summary>
    /// Passed to payload validation for media handling, and its DataDir is used when building each
    /// queued response.
    /// </summary>
    private readonly OzMediaStorageService _mediaStorage;

    /// <summary>
    /// Initializes a new endpoint instance with the default API media service.
    /// </summary>
    public OzBatchSendMessagesEndpoint()
        : this(new OzMediaStorageService())
    {
    }

    /// <summary>
    /// Initializes a new endpoint instance and uses the media storage service supplied.
    /// </summary>
    public OzBatchSendMessagesEndpoint(OzMediaStorageService mediaStorage)
    {
        ArgumentNullException.ThrowIfNull(mediaStorage);
        _mediaStorage = mediaStorage;
    }

    /// <summary>
    /// Validates and expands the batch request, queues every allowed item, and returns the
    /// queued batch result.
    /// </summary>
    public OzHttpApiV2EndpointResult Execute(OzHttpApiV2Context context)
    {
        ArgumentNullException.ThrowIfNull(context);

        OzC user = context.User ?? throw OzHttpApiV2Exception.Unauthorized("User context is not available.");
        OzBatchSendMessagesRequest batch = OzHttpApiV2Json.Deserialize<OzBatchSendMessagesRequest>(context.RawBody);
        // All validation runs here, before any task exists; an exception thrown from this call
        // reaches the caller with nothing submitted.
        List<OzValidatedDispatchSpec> dispatchSpecs = ValidateAndExpandBatch(batch, user, _mediaStorage);
        // Both lists are pre-sized to the spec count and filled in the same loop, so response item
        // i describes delivery task i.
        List<OzMessageDeliveryTask> deliveryTasks = new(dispatchSpecs.Count);
        List<OzMessageResponse> items = new(dispatchSpecs.Count);
        foreach (OzValidatedDispatchSpec spec in dispatchSpecs)
        {
            OzMessageDeliveryTask deliveryTask = OzHttpApiV2MessageMapper.CreateDeliveryTask(spec);
            deliveryTasks.Add(deliveryTask);
            // The response is built from the same task object that is queued, rather than from the
            // spec alone.
            items.Add(OzHttpApiV2MessageMapper.ToQueuedMessageResponse(deliveryTask, spec, user, _mediaStorage.DataDir));
        }

        // A single call submits the entire batch, after every response item has already been
        // built.
        user.Msg.Out(deliveryTasks.ToArray());
        OzBatchSendMessagesResponse response = new(items);

        // 202 reports that the tasks were accepted for queuing, not that they were delivered.
        return new OzHttpApiV2EndpointResult(
            StatusCode: 202,
            JsonBody: OzHttpApiV2Json.Serialize(response)
        );
    }

    private static List<OzValidatedDispatchSpec> ValidateAndExpandBatch(
        OzBatchSendMessagesRequest request,
        OzC user,
        OzMediaStorageService mediaStorage)
    {
        ArgumentNullException.ThrowIfNull(request);

        // A missing array and an empty array are both rejected with the same message.
        if (request.Messages is null || request.Messages.Count == 0)
            throw OzHttpApiV2Exception.ValidationError(
                "The 'messages' array is required and must contain at least one item.",
                "Provide an array containing 1 to 100 message items in 'messages'.");

        if (request.Messages.Count > MaxBatchMessages)
            throw OzHttpApiV2Exception.ValidationError(
                $"The 'messages' array contains {request.Messages.Count} items, which exceeds the maximum of {MaxBatchMessages}.",
                "Provide an array containing 1 to 100 message items in 'messages'.");

        // Captured once so every item and recipient shares one creation time, which is also the
        // reference point for resolving schedule and expiry.
        DateTimeOffset createdAt = DateTimeOffset.Now;
        List<OzValidatedDispatchSpec> dispatchSpecs = [];
        for (int i = 0; i < request.Messages.Count; i++)
            ExpandMessageItem(
                request.Messages[i],
                request.Globals,
                createdAt,
                i,
                user,
                mediaStorage,
                dispatchSpecs);

        return dispatchSpecs;
    }

    private static void ExpandMessageItem(
        OzSendMessageRequest item,
        OzBatchGlobals? globals,
        DateTimeOffset createdAt,
        int index,
        OzC user,
        OzMediaStorageService mediaStorage,
        List<OzValidatedDispatchSpec> output)
    {
        // Computed before the null check because ResolveItemLabel tolerates a null item; a null
        // element at index 3 is reported as "messages[3]".
        string itemLabel = ResolveItemLabel(item, index);
        if (item is null)
            throw OzHttpApiV2Exception.ValidationError(
                $"[{itemLabel}] Batch message item cannot be null.",
                "Ensure each element in 'messages' array is a valid non-null message object.");

        IReadOnlyList<string> recipients = ValidateBatchRecipients(item.To, itemLabel);
        // Each field falls back independently with ??, so the item wins whenever its value is
        // non-null. An item Type of null with a global Type of "sms" gives "sms", while an item's
        // empty string still overrides the global.
        string type = item.Type ?? globals?.Type;
        string normalizedType = OzSendMessageEndpoint.ValidateMessageType(type, itemLabel);
        OzValidatedPayload payload = OzSendMessageEndpoint.ValidatePayload(
            normalizedType,
            item.Subject ?? globals?.Subject,
            item.Content ?? globals?.Content,
            item.HexContent ?? globals?.HexContent,
            item.UserDataHeader ?? globals?.UserDataHeader,
            item.DataCoding ?? globals?.DataCoding,
            item.Media ?? globals?.Media,
            itemLabel,
            user,
            mediaStorage);

        // Sender and webhook receive the item and global values separately, so the precedence
        // between them is decided inside those helpers.
        string sender = OzSendMessageEndpoint.ResolveSender(item.From, globals?.From);
        string webhookUrl = OzSendMessageEndpoint.ResolveWebhookUrl(item.Webhook, globals?.Webhook, itemLabel);
        (DateTimeOffset scheduledAt, DateTimeOffset expiresAt) = OzSendMessageEndpoint.ResolveScheduleTimestamps(
            item.ScheduledAt ?? globals?.ScheduledAt,
            item.ExpiresAt ?? globals?.ExpiresAt,
            createdAt,
            itemLabel);

        // Every recipient gets its own spec with identical payload, timestamps and
        // ClientReference; repeated numbers in 'to' are not merged and yield duplicate tasks.
        foreach (string recipient in recipients)
            output.Add(CreateSpec(
                sender,
                recipient,
                normalizedType,
                payload,
                createdAt,
                scheduledAt,
                expiresAt,
                item.ClientReference,
                webhookUrl));
    }

    private static OzValidatedDispatchSpec CreateSpec(
        string sender,
        string recipient,
        string type,
        OzValidatedPayload payload,
        DateTimeOffset createdAt,
        DateTimeOffset scheduledAt,
        DateTimeOffset expiresAt,
        string? clientReference,
        string? webhookUrl
    ) => new(
            sender,
            recipient,
            type,
            payload.Subject,
            payload.Content,
            payload.HexContent,
            payload.UserDataHeader,
            payload.DataCoding,
            payload.Media,
            createdAt,
            scheduledAt,
            expiresAt,
            clientReference,
            webhookUrl
        );

    /// <summary>
    /// Only checks that the list is non-null and non-empty; individual numbers are passed through
    /// unchanged.
    /// </summary>
    private static IReadOnlyList<string> ValidateBatchRecipients(
        IReadOnlyList<string> recipients,
        string itemLabel)
    {
        if (recipients is null || recipients.Count == 0)
            throw OzHttpApiV2Exception.ValidationError(
                $"[{itemLabel}] Each batch message item must specify at least one recipient in 'to'.",
                "Provide a recipient phone number or array of phone numbers in 'to'.");

        return recipients;
    }

    private static string ResolveItemLabel(OzSendMessageRequest? item, int index)
    {
        // A null, empty or whitespace client reference falls back to the positional label, so
        // error messages always name some item.
        if (String.IsNullOrWhiteSpace(item?.ClientReference))
            return $"messages[{index}]";
        return item.ClientReference;
    }
}
