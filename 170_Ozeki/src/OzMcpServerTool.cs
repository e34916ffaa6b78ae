/*
 * Defines the contract MCP tools implement, a description plus a call handler, and the exception
 * that tools throw to report a JSON-RPC error code with a message.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Ozeki;

public interface IOzMcpServerTool
{
    OzMcpTool Description { get; }
    OzMcpCallToolResult HandleToolCall(IDictionary<string, JsonElement> arguments, OzJsonRpcRequest request);
}

public class OzMcpProtocolException : Exception
{
    public OzMcpProtocolException(OzMcpErrorCode code, string message, Exception cause)
        : base(message, cause)
    {
        Code = code;
    }

    public OzMcpProtocolException(OzMcpErrorCode code, string message)
        : base(message)
    {
        Code = code;
    }

    public OzMcpErrorCode Code { get; }
}
