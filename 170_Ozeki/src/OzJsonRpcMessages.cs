using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Ozeki;

/// <summary>
/// A JSON-RPC 2.0 message as it travels in an MCP request or reply. The converter reads the
/// fields of the object to tell a request (id and method), a notification (method only), a
/// response (id and result) and an error (error) apart.
/// </summary>
[JsonConverter(typeof(OzJsonRpcMessageConverter))]
public abstract class OzJsonRpcMessage
{
    [JsonPropertyName("jsonrpc")]
    public string JsonRpc { get; set; } = "2.0";

    /// <summary>
    /// What the server knows of the message besides its JSON (the logged in user); never sent.
    /// </summary>
    [JsonIgnore]
    public OzJsonRpcMessageContext Context { get; set; }
}

public class OzJsonRpcMessageContext
{
    public OzC User { get; set; }
}

public abstract class OzJsonRpcMessageWithId : OzJsonRpcMessage
{
    /// <summary>
    /// A string or a number, as the client chose it; a reply carries its request's id.
    /// </summary>
    [JsonPropertyName("id")]
    public JsonNode Id { get; set; }
}

public class OzJsonRpcRequest : OzJsonRpcMessageWithId
{
    [JsonPropertyName("method")]
    public required string Method { get; set; }

    [JsonPropertyName("params")]
    public JsonNode Params { get; set; }
}

public class OzJsonRpcNotification : OzJsonRpcMessage
{
    [JsonPropertyName("method")]
    public required string Method { get; set; }

    [JsonPropertyName("params")]
    public JsonNode Params { get; set; }
}

public class OzJsonRpcResponse : OzJsonRpcMessageWithId
{
    [JsonPropertyName("result")]
    public required JsonNode Result { get; set; }
}

public class OzJsonRpcError : OzJsonRpcMessageWithId
{
    [JsonPropertyName("error")]
    public required OzJsonRpcErrorDetail Error { get; set; }
}

public class OzJsonRpcErrorDetail
{
    [JsonPropertyName("code")]
    public required int Code { get; set; }

    [JsonPropertyName("message")]
    public required string Message { get; set; }
}

/// <summary>
/// Reads a message into the class its fields name; a body that is no JSON-RPC 2.0 object is a
/// JsonException. Writes each message as its own class.
/// </summary>
public class OzJsonRpcMessageConverter : JsonConverter<OzJsonRpcMessage>
{
    public override OzJsonRpcMessage Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (JsonNode.Parse(ref reader) is not JsonObject json)
        {
            throw new JsonException("A JSON-RPC message is a JSON object.");
        }

        if (json["jsonrpc"] is not JsonValue version || version.GetValueKind() != JsonValueKind.String || version.GetValue<string>() != "2.0")
        {
            throw new JsonException("The 'jsonrpc' member of a JSON-RPC message is \"2.0\".");
        }

        bool hasId = json.ContainsKey("id");
        if (json.ContainsKey("method"))
        {
            return hasId ? read<OzJsonRpcRequest>(json, options) : read<OzJsonRpcNotification>(json, options);
        }

        if (json.ContainsKey("error"))
        {
            return read<OzJsonRpcError>(json, options);
        }

        if (hasId && json.ContainsKey("result"))
        {
            return read<OzJsonRpcResponse>(json, options);
        }

        throw new JsonException("The JSON object is no JSON-RPC request, notification, response or error.");
    }

    public override void Write(Utf8JsonWriter writer, OzJsonRpcMessage value, JsonSerializerOptions options)
    {
        JsonSerializer.Serialize(writer, value, options.GetTypeInfo(value.GetType()));
    }

    private static T read<T>(JsonObject json, JsonSerializerOptions options)
        where T : OzJsonRpcMessage
    {
        return (T)json.Deserialize(options.GetTypeInfo(typeof(T)));
    }
}
