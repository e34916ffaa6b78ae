/*
 * Converts DateTimeOffset values to and from JSON strings. Reading is lenient and accepts anything
 * DateTimeOffset.TryParse can read under the invariant culture. Writing always uses a single fixed
 * pattern with whole seconds and a numeric offset.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Ozeki.HttpApiV2.Models
{
    public sealed class OzIso8601DateTimeOffsetJsonConverter
        : JsonConverter<DateTimeOffset>
    {
        /// <summary>
        /// zzz writes the offset as +hh:mm, and fractional seconds are never written, so a round
        /// trip can lose sub-second precision.
        /// </summary>
        private const String IsoFormat = "yyyy-MM-ddTHH:mm:sszzz";

        public override DateTimeOffset Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            // Only string tokens are accepted. A numeric timestamp raises a JsonException, which
            // OzHttpApiV2Json.Deserialize turns into InvalidJson.
            if (reader.TokenType != JsonTokenType.String)
            {
                throw new JsonException(
                    "Expected an ISO 8601 string timestamp.");
            }

            String raw = reader.GetString()!;

            // The text does not have to match IsoFormat; any form TryParse understands under the
            // invariant culture is accepted.
            if (!DateTimeOffset.TryParse(
                    raw,
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.RoundtripKind,
                    out DateTimeOffset value))
            {
                throw new JsonException(
                    $"Invalid ISO 8601 timestamp: '{raw}'.");
            }

            return value;
        }

        public override void Write(
            Utf8JsonWriter writer,
            DateTimeOffset value,
            JsonSerializerOptions options)
        {
            ArgumentNullException.ThrowIfNull(writer);

            writer.WriteStringValue(
                value.ToString(
                    IsoFormat,
                    CultureInfo.InvariantCulture));
        }
    }
}
