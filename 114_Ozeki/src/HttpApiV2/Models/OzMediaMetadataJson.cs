/*
 * Serializes and parses media metadata as JSON through one shared options instance, using
 * camelCase names, indented output and a custom DateTimeOffset converter.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Ozeki.HttpApiV2.Models;

public static class OzMediaMetadataJson
{
    /// <summary>
    /// Built once when the type initializes; the serializer locks options after first use, so later
    /// changes to it throw.
    /// </summary>
    public static readonly JsonSerializerOptions Options = CreateOptions();

    public static string Serialize(OzMediaMetadata metadata) =>
        JsonSerializer.Serialize(metadata, Options);

    /// <summary>
    /// Returns null when the JSON text is the literal null.
    /// </summary>
    public static OzMediaMetadata? Deserialize(string json) =>
        JsonSerializer.Deserialize<OzMediaMetadata>(json, Options);


    /// <summary>
    /// Reading accepts property names in any casing, and null properties are written out rather
    /// than omitted.
    /// </summary>
    private static JsonSerializerOptions CreateOptions() => new JsonSerializerOptions
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.Never,
        WriteIndented = true,
        PropertyNameCaseInsensitive = true,
        Converters = { new OzIso8601DateTimeOffsetJsonConverter() }
    };
}
