/*
 * Constants for the MCP request method names and notification names, plus the standard JSON-RPC
 * error codes that protocol exceptions carry.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Ozeki;

//////////////////////////////////////////////////////////////////////////////
//RequestMethods/ The preserved protocol method names.
//////////////////////////////////////////////////////////////////////////////

public static class OzMcpRequestMethods
{
    public const string ToolsList = "tools/list";
    public const string ToolsCall = "tools/call";
    public const string Ping = "ping";
    public const string Initialize = "initialize";
}

public static class OzMcpNotificationMethods
{
    public const string ToolListChangedNotification = "notifications/tools/list_changed";
    public const string InitializedNotification = "notifications/initialized";
}

/// <summary>
/// Numeric values are the standard JSON-RPC error codes; OzMcpProtocolException carries one of
/// them.
/// </summary>
public enum OzMcpErrorCode
{
    // Standard JSON-RPC error codes
    ParseError = -32700,
    InvalidRequest = -32600,
    MethodNotFound = -32601,
    InvalidParams = -32602,
    InternalError = -32603,
}
