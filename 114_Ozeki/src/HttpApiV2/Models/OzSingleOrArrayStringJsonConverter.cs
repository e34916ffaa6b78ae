/*
 * Reads a JSON property that may be either one string or an array of strings into a read-only
 * list, and always writes it back as an array. Each string is trimmed and blank strings are
 * rejected. An empty array is also an error, so every successful read yields at least one
 * non-blank entry. Failures are JsonExceptions whose messages refer to the 'to' recipient
 * property.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Ozeki.HttpApiV2.Models
{
    public sealed class OzSingleOrArrayStringJsonConverter
        : JsonConverter<IReadOnlyList<String>>
    {
        public override IReadOnlyList<String>? Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            // "123" gives a one-item list and ["1","2"] gives two items. Numbers, objects and
            // other token types are rejected.
            return reader.TokenType switch
            {
                JsonTokenType.String => ReadSingle(ref reader),
                JsonTokenType.StartArray => ReadArray(ref reader),
                _ => throw new JsonException(
                    "The 'to' property must be a string " +
                    "or an array of strings.")
            };
        }

        public override void Write(
            Utf8JsonWriter writer,
            IReadOnlyList<String> value,
            JsonSerializerOptions options)
        {
            ArgumentNullException.ThrowIfNull(writer);

            // A single recipient is still written as an array, so the output shape does not depend
            // on the count.
            writer.WriteStartArray();
            // A null list is written as an empty array instead of failing.
            foreach (String item in value ?? Array.Empty<String>())
            {
                writer.WriteStringValue(item);
            }
            writer.WriteEndArray();
        }

        private static IReadOnlyList<String> ReadSingle(
            ref Utf8JsonReader reader)
        {
            // Read only dispatches here for a string token, so GetString does not return null.
            String value = reader.GetString()!;

            if (String.IsNullOrWhiteSpace(value))
            {
                throw new JsonException(
                    "Recipient phone number in 'to' " +
                    "cannot be empty.");
            }

            // The blank check runs on the raw text, so whitespace-only input throws, while " 123 "
            // is returned as "123".
            return [value.Trim()];
        }

        private static IReadOnlyList<String> ReadArray(
            ref Utf8JsonReader reader)
        {
            List<String> values = new();

            // Each Read moves onto the next element. The loop stops at EndArray, which leaves the
            // reader on the closing token as a converter's Read must.
            while (reader.Read()
                && reader.TokenType != JsonTokenType.EndArray)
            {
                // Nested arrays or objects are not skipped; the first element that is not a string
                // throws.
                values.Add(ReadArrayElement(ref reader));
            }

            // Rejects [] so that every successful read has at least one recipient.
            if (values.Count == 0)
            {
                throw new JsonException(
                    "The 'to' recipient array must contain " +
                    "at least one phone number.");
            }

            return values;
        }

        private static String ReadArrayElement(
            ref Utf8JsonReader reader)
        {
            if (reader.TokenType != JsonTokenType.String)
            {
                throw new JsonException(
                    "Each element in 'to' array must be a string.");
            }

            String value = reader.GetString()!;

            // Applies the same blank rule as ReadSingle, with a message that names the array.
            if (String.IsNullOrWhiteSpace(value))
            {
                throw new JsonException(
                    "Recipient phone number in 'to' array " +
                    "cannot be empty.");
            }

            return value.Trim();
        }
    }
}
