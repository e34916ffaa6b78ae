/*
 * Maps a library's JSON object: dependency names to strings, and keys to runtime-target and
 * runtime details.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Ozeki;

public class TargetLibrary
{
    /// <summary>
    /// Stays null if the JSON omits this property.
    /// </summary>
    [JsonPropertyName("dependencies")]
    public Dictionary<string, string> Dependencies { get; set; }

    [JsonPropertyName("runtimeTargets")]
    public Dictionary<string, RuntimeTargetDetail> RuntimeTargets { get; set; }

    [JsonPropertyName("runtime")]
    public Dictionary<string, RuntimeDetail> Runtimes { get; set; } // Runtime helyett runtime kulcsot használunk
}
