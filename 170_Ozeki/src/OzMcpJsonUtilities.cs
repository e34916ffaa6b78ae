using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace Ozeki;

/// <summary>
/// The JSON settings of the MCP server: its messages are read and written through
/// OzMcpJsonSerializerContext.
/// </summary>
internal static class OzMcpJsonUtilities
{
    public static readonly Encoding NoBomUtf8Encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);

    public static JsonSerializerOptions DefaultOptions => OzMcpJsonSerializerContext.Default.Options;

    public static JsonTypeInfo<T> GetTypeInfo<T>(JsonSerializerOptions options)
    {
        return (JsonTypeInfo<T>)options.GetTypeInfo(typeof(T));
    }
}
