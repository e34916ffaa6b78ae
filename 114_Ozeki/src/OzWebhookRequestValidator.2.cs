/*
 * Checks a webhook registration body before it is used. The URL must be non-blank and, after
 * trimming, parse as an absolute http or https URL; the events list must be non-empty, with every
 * entry a known event name. The URL is checked first, so a request with both faults reports the
 * URL error, and any failure is a 422 validation exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.HttpApiV2.Models;

namespace Ozeki
{
    /// <summary>
    /// Shared request-body validation for webhook registration endpoints.
    /// </summary>
    public static class OzWebhookRequestValidator
    {
        /// <summary>
        /// Validates the URL and event list from the incoming request body, throwing
        /// <see cref="OzHttpApiV2Exception"/> with a 422 error on failure.
        /// </summary>
        public static (string NormalizedUrl, IReadOnlyList<string> Events) Validate(OzConfigureWebhookRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);

            string validatedUrl = ValidateUrl(request.Url);
            IReadOnlyList<string> validatedEvents = ValidateEvents(request.Events);

            return (validatedUrl, validatedEvents);
        }

        private static string ValidateUrl(string rawUrl)
        {
            if (string.IsNullOrWhiteSpace(rawUrl))
            {
                throw OzHttpApiV2Exception.ValidationError(
                    "The 'url' field is required.",
                    "Provide a non-empty HTTP or HTTPS URL in the 'url' field.");
            }

            string trimmedUrl = rawUrl.Trim();
            if (!OzHttpApiV2UrlRules.IsValidHttpUrl(trimmedUrl))
            {
                throw OzHttpApiV2Exception.ValidationError(
                    $"The 'url' field '{trimmedUrl}' is not a valid absolute HTTP or HTTPS URL.",
                    "Ensure the webhook URL is a valid absolute HTTP or HTTPS URL.");
            }

            // The trimmed form is returned, so the validated URL carries no surrounding
            // whitespace.
            return trimmedUrl;
        }

        private static IReadOnlyList<string> ValidateEvents(IReadOnlyList<string> rawEvents)
        {
            if (rawEvents is null || rawEvents.Count == 0)
            {
                throw OzHttpApiV2Exception.ValidationError(
                    "The 'events' field is required and must contain at least one event name.",
                    $"Provide a non-empty array of event names. Allowed events: {string.Join(", ", OzWebhookEventTypes.All)}.");
            }

            // A null entry is looked up as an empty string, but FirstOrDefault then returns that
            // null element itself, so the separate null check below is what rejects it.
            var unknownEvent = rawEvents.FirstOrDefault(e => !OzWebhookEventTypes.All.Contains(e ?? string.Empty));

            if (unknownEvent is not null || rawEvents.Any(e => e is null))
            {
                throw OzHttpApiV2Exception.ValidationError(
                    $"Unknown event name '{unknownEvent ?? "null"}' in 'events'.",
                    $"Use only supported event names: {string.Join(", ", OzWebhookEventTypes.All)}.");
            }

            // Duplicates are removed, so a list naming the same event twice yields it once.
            return rawEvents.Distinct().ToList();
        }
    }
}
