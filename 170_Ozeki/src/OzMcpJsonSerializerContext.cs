using System.Text.Json;
using System.Text.Json.Serialization;

namespace Ozeki
{
	[JsonSourceGenerationOptions(JsonSerializerDefaults.Web,
		DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
		NumberHandling = JsonNumberHandling.AllowReadingFromString)]
	[JsonSerializable(typeof(OzJsonRpcMessage))]
	[JsonSerializable(typeof(OzJsonRpcMessage[]))]
	[JsonSerializable(typeof(OzJsonRpcRequest))]
	[JsonSerializable(typeof(OzJsonRpcNotification))]
	[JsonSerializable(typeof(OzJsonRpcResponse))]
	[JsonSerializable(typeof(OzJsonRpcError))]
	[JsonSerializable(typeof(OzMcpCallToolRequestParams))]
	[JsonSerializable(typeof(OzMcpCallToolResult))]
	[JsonSerializable(typeof(OzMcpInitializeRequestParams))]
	[JsonSerializable(typeof(OzMcpInitializeResult))]
	[JsonSerializable(typeof(OzMcpListToolsRequestParams))]
	[JsonSerializable(typeof(OzMcpListToolsResult))]
	[JsonSerializable(typeof(OzMcpPingResult))]
	[JsonSerializable(typeof(OzMcpContentBlock))]
	[JsonSerializable(typeof(OzMcpTextContentBlock))]
	partial class OzMcpJsonSerializerContext : JsonSerializerContext
	{
	}
}
