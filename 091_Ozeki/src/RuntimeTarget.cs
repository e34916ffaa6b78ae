/*
 * Holds a runtime target's name, read from the JSON "name" property.
 */
using System.Text.Json.Serialization;

namespace Ozeki;

public class RuntimeTarget
{
    [JsonPropertyName("name")]
    public string Name { get; set; }
}
