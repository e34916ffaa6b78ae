/*
 * Name and title metadata that serialize to the JSON keys "name" and "title".
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Ozeki;

public interface IOzMcpBaseMetadata
{
    [JsonPropertyName("name")]
    string Name { get; set; }

    [JsonPropertyName("title")]
    string Title { get; set; }
}
