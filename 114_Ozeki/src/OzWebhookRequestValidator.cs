/*
 * Checks a webhook configuration request and returns its trimmed URL and de-duplicated event list.
 * It throws a validation error on the first problem found, and the URL is checked before the
 * events.
 */
using Ozeki.HttpApiV2.Models;

namespace Ozeki;

/// <summary>
/// Validates webhook configure request payloads.
/// </summary>
public static class OzWebhookRequestValidator
{
    public static (string NormalizedUrl, IReadOnlyList<string> Events) Validate(
        OzConfigureWebhookRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        var url = ValidateUrl(request.Url);
        var events = ValidateEvents(request.Events);
        return (url, events);
    }

    private static string ValidateUrl(string? rawUrl)
    {
        if (string.IsNullOrWhiteSpace(rawUrl))
        {
            throw OzHttpApiV2Exception.ValidationError(
                "The 'url' field is required.",
                "Provide a non-empty HTTP or HTTPS URL in the 'url' field.");
        }

        // Only the trimmed value is validated and returned, so callers get the URL without
        // surrounding whitespace.
        var trimmed = rawUrl.Trim();
        if (!OzHttpApiV2UrlRules.IsValidHttpUrl(trimmed))
        {
            throw OzHttpApiV2Exception.ValidationError(
                $"The 'url' field '{trimmed}' is not a valid absolute HTTP or HTTPS URL.",
                "Ensure the webhook URL is a valid absolute HTTP or HTTPS URL."
            );
        }

        return trimmed;
    }

    private static IReadOnlyList<string> ValidateEvents(IReadOnlyList<string>? rawEvents)
    {
        if (rawEvents is null || rawEvents.Count == 0)
        {
            throw OzHttpApiV2Exception.ValidationError(
                "The 'events' field is required and must contain at least one event name.",
                $"Provide a non-empty array of event names. Allowed events: {string.Join(", ", OzWebhookEventTypes.All)}.");
        }

        // FirstOrDefault returns a null entry as null, which looks the same as finding no unknown
        // entry, so nulls need the separate check. For ['x', null] with 'x' unknown, the message
        // names 'x'; for [null], it names 'null'.
        var unknown = rawEvents.FirstOrDefault(e => !OzWebhookEventTypes.All.Contains(e ?? string.Empty));
        if (unknown is not null || rawEvents.Any(e => e is null))
        {
            throw OzHttpApiV2Exception.ValidationError(
                $"Unknown event name '{unknown ?? "null"}' in 'events'.",
                $"Use only supported event names: {string.Join(", ", OzWebhookEventTypes.All)}.");
        }

        // Duplicates are dropped, so ['a', 'a'] yields a single 'a'.
        return [.. rawEvents.Distinct()];
    }
}
