/*
 * Holds one shared set of System.Text.Json options and wraps serialization so that each parse
 * failure reaches callers as OzHttpApiV2Exception.InvalidJson. The options use camelCase names,
 * leave out null properties when writing, match property names case-sensitively, and format
 * DateTimeOffset through the ISO 8601 converter.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Ozeki.HttpApiV2.Models
{
    public static class OzHttpApiV2Json
    {
        public static readonly JsonSerializerOptions Options
            = CreateOptions();

        public static String Serialize<T>(T value)
            => JsonSerializer.Serialize(value, Options);

        public static T Deserialize<T>(String rawJson)
        {
            // This is checked before parsing because an empty body would otherwise raise a
            // JsonException with a less specific message.
            if (String.IsNullOrWhiteSpace(rawJson))
            {
                throw OzHttpApiV2Exception.InvalidJson(
                    "Request body cannot be empty.");
            }

            try
            {
                // A literal JSON null in the body deserializes to null and is rejected here.
                return JsonSerializer.Deserialize<T>(
                           rawJson,
                           Options)
                       ?? throw OzHttpApiV2Exception.InvalidJson(
                              "Request body deserialized to null.");
            }
            catch (JsonException e)
            {
                // Only JsonException is translated, and the parser's own message is passed through
                // as the description.
                throw OzHttpApiV2Exception.InvalidJson(e.Message);
            }
        }

        private static JsonSerializerOptions CreateOptions()
            => new()
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                DefaultIgnoreCondition =
                    JsonIgnoreCondition.WhenWritingNull,
                PropertyNameCaseInsensitive = false,
                Converters =
                {
                    new OzIso8601DateTimeOffsetJsonConverter()
                }
            };
    }
}
