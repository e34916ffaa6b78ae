/*
 * Serves one HTTP exchange of MCP over HTTP for an already authenticated user. The request is
 * dispatched on its HTTP method: POST is read as a single JSON-RPC message, and GET and any other
 * method get 405. JSON-RPC requests are routed by method name to handlers registered in the
 * constructor: initialize, ping, tools/list and tools/call. Notifications get a bare 202. Replies
 * are written as plain JSON, or as one server-sent event when the Accept header asks for an event
 * stream, and each write path sets the status and closes the response. Tools added with AddTool
 * after construction live in a list that the tool handlers read at call time. Traffic is logged to
 * this server's log source and, when the user allows it, to the user's own log.
 */
using System.Text;
using System.Text.Json;

namespace Ozeki;

internal class OzMcpServer
{
    /// <summary>
    /// Nullable; it is passed to OzLogger as is whenever a message is logged.
    /// </summary>
    public OzLogSource? LogSource;

    /// <summary>
    /// Gates only the full request and response dumps to LogSource; the per-user dumps depend on
    /// the user's CanLogCommunication instead.
    /// </summary>
    public bool LogHttpRequests;

    /// <summary>
    /// Sent back from initialize whatever version the client asks for; it is also one of the
    /// versions accepted in the MCP-Protocol-Version header.
    /// </summary>
    private const string LatestProtocolVersion = "2025-11-25";

    /// <summary>
    /// Required and init-only, so an instance always has them set. The initialize handler reads
    /// them when it runs, not when it is registered.
    /// </summary>
    public required OzMcpImplementation ServerInfo { get; init; }
    public required string Instructions { get; init; }

    /// <summary>
    /// Starts empty and is filled only through AddTool, in call order.
    /// </summary>
    readonly List<IOzMcpServerTool> _tools = new();

    public OzMcpServer()
    {
        // The handler lambdas capture this instance, so tools added after the constructor still
        // show up in tools/list and tools/call.
        ConfigureInitialize();
        ConfigureTools();
        ConfigurePing();
    }

    #region Destination

    private async Task SendMessageAsync(IOzHttpListenerContext context, CancellationToken cancellationToken, OzJsonRpcMessage message)
    {
        // For replies built from a request, this user is the one attached in
        // TryReadJsonRpcMessageAsync, so per-user logging follows the request.
        var user = message.Context?.User;

        await WriteJsonOrSseAsync(context, cancellationToken, user, 200, message);
    }

    #endregion

    #region WriteResponse

    private async Task WriteJsonRpcErrorAsync(IOzHttpListenerContext context, CancellationToken cancellationToken, OzC user, int statusCode, string errorMessage, int errorCode = -32000)
    {
        // No Id is set, so this error is not tied to any request id; it is used for failures found
        // before or outside request dispatch.
        var message = new OzJsonRpcError
        {
            Error = new OzJsonRpcErrorDetail
            {
                Code = errorCode,
                Message = errorMessage
            }
        };
        await WriteJsonOrSseAsync(context, cancellationToken, user, statusCode, message);
    }

    private async Task WriteTextAsync(IOzHttpListenerContext context, CancellationToken cancellationToken, OzC user, int statusCode, string text)
    {
        // Used for the 405 replies; unlike the JSON writers, it adds no cache headers.
        var bytes = System.Text.Encoding.UTF8.GetBytes(text);
        context.Response.StatusCode = statusCode;
        context.Response.ContentType = "text/plain";
        context.Response.ContentEncoding = System.Text.Encoding.UTF8;
        context.Response.ContentLength64 = bytes.Length;
        await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length, cancellationToken);
        context.Response.Close();

        LogResponse(context, user, text);
    }

    private async Task WriteJsonOrSseAsync(IOzHttpListenerContext context, CancellationToken cancellationToken, OzC user, int statusCode, OzJsonRpcMessage message)
    {
        var accept = context.Request.Headers["Accept"] ?? "";
        // An ordinal substring test: any Accept value containing "text/event-stream" gets SSE,
        // even if it also lists application/json.
        if (accept.Contains("text/event-stream"))
        {
            await WriteSseAsync(context, cancellationToken, user, statusCode, message);
        }
        else
        {
            await WriteJsonAsync(context, cancellationToken, user, statusCode, message);
        }
    }

    private async Task WriteJsonAsync(IOzHttpListenerContext context, CancellationToken cancellationToken, OzC user, int statusCode, OzJsonRpcMessage message)
    {
        // Serializes through the source-generated context as the base message type, so the
        // concrete response, error or result type must be known to that context.
        var json = JsonSerializer.Serialize(message, OzMcpJsonSerializerContext.Default.OzJsonRpcMessage);
        // Written without a BOM, so the body starts straight at the JSON text and ContentLength64
        // matches the bytes exactly.
        var bytes = OzMcpJsonUtilities.NoBomUtf8Encoding.GetBytes(json);

        context.Response.StatusCode = statusCode;
        context.Response.ContentType = "application/json";
        context.Response.ContentEncoding = System.Text.Encoding.UTF8;
        context.Response.ContentLength64 = bytes.Length;
        context.Response.AddHeader("Cache-Control", "no-cache,no-store");
        context.Response.AddHeader("X-Accel-Buffering", "no"); // this is to disable buffering
        await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length, cancellationToken);
        context.Response.Close();

        LogResponse(context, user, json);
    }

    private async Task WriteSseAsync(IOzHttpListenerContext context, CancellationToken cancellationToken, OzC user, int statusCode, OzJsonRpcMessage message)
    {
        var json = JsonSerializer.Serialize(message, OzMcpJsonSerializerContext.Default.OzJsonRpcMessage);
        // A single SSE event: a "data: " prefix, the JSON on one line, and a blank line. {"id":1}
        // becomes "data: {\"id\":1}\n\n", and the stream is closed after it.
        var line = $"data: {json}\n\n";
        var bytes = OzMcpJsonUtilities.NoBomUtf8Encoding.GetBytes(line);

        context.Response.StatusCode = statusCode;
        context.Response.ContentType = "text/event-stream";
        context.Response.ContentEncoding = System.Text.Encoding.UTF8;
        context.Response.ContentLength64 = bytes.Length;
        context.Response.AddHeader("Cache-Control", "no-cache,no-store");
        context.Response.AddHeader("X-Accel-Buffering", "no"); // this is to disable buffering
        await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length, cancellationToken);
        context.Response.Close();

        LogResponse(context, user, line);
    }

    #endregion

    #region ProcessMessage

    public async Task HandleContextAsync(IOzHttpListenerContext context, CancellationToken cancellationToken, OzC user)
    {
        // The request is logged before any validation, so rejected requests also appear in the
        // logs.
        LogRequest(context, user);

        try
        {
            // A missing header passes; only a present value outside SupportedProtocolVersions is
            // rejected, with 400 and code -32000.
            if (!ValidateProtocolVersionHeader(context, out var protocolValidationError))
            {
                await WriteJsonRpcErrorAsync(context, cancellationToken, user, 400, protocolValidationError ?? "", -32000);
                return;
            }

            // The method names are matched case-sensitively, so a lowercase "post" falls to 405.
            switch (context.Request.HttpMethod)
            {
                case "GET":
                {
                    await HandleGetAsync(context, cancellationToken, user);
                    break;
                }

                case "POST":
                {
                    await HandlePostAsync(context, cancellationToken, user);
                    break;
                }

                default:
                {
                    await WriteTextAsync(context, cancellationToken, user, 405, "Method Not Allowed");
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            // Anything not handled below ends here and is answered with 500 and JSON-RPC code
            // -32603.
            LogError(context, user, "Unexpected error occurred while processing the request.", ex);

            await WriteJsonRpcErrorAsync(context, cancellationToken, user, 500, "Internal Server Error: Unexpected error occurred.", -32603);
        }
    }


    private async Task HandleGetAsync(IOzHttpListenerContext context, CancellationToken cancellationToken, OzC user)
    {
        // No server-to-client event stream is offered, so GET always gets 405.
        await WriteTextAsync(context, cancellationToken, user, 405, "Method Not Allowed");
    }

    private async Task HandlePostAsync(IOzHttpListenerContext context, CancellationToken cancellationToken, OzC user)
    {
        var message = await TryReadJsonRpcMessageAsync(context, cancellationToken, user);

        if (message == null)
        {
            // Code -32700 is the JSON-RPC parse error. It is also used when the body is the JSON
            // literal null, which deserializes to null.
            await WriteJsonRpcErrorAsync(context, cancellationToken, user, 400, "Bad Request: The POST body did not contain a valid JSON-RPC message.", -32700);
            return;
        }

        await HandleMessageAsync(context, cancellationToken, message);
    }

    private async Task<OzJsonRpcMessage?> TryReadJsonRpcMessageAsync(IOzHttpListenerContext context, CancellationToken cancellationToken, OzC user)
    {
        try
        {
            var message = await JsonSerializer.DeserializeAsync(context.Request.InputStreamCopy, OzMcpJsonUtilities.GetTypeInfo<OzJsonRpcMessage>(OzMcpJsonUtilities.DefaultOptions), cancellationToken);
            if (message is not null)
            {
                // Attaches the authenticated user, so the handlers, the error replies and per-user
                // logging can all reach it through the message.
                message.Context = new OzJsonRpcMessageContext { User = user };
            }
            return message;
        }
        catch (Exception ex)
        {
            LogError(context, user, "Failed to deserialize JSON-RPC message.", ex);
            return null;
        }
    }

    private async Task HandleMessageAsync(IOzHttpListenerContext context, CancellationToken cancellationToken, OzJsonRpcMessage message)
    {
        try
        {
            await HandleMessageCoreAsync(context, cancellationToken, message);
        }
        catch (Exception ex)
        {
            // Only requests get an error reply. Notifications have no id to answer to, so a
            // failure there writes nothing here.
            if (message is OzJsonRpcRequest request)
            {
                var errorDetail = CreateErrorDetail(ex);

                var response = new OzJsonRpcError
                {
                    Id = request.Id,
                    Error = errorDetail,
                    Context = new OzJsonRpcMessageContext { User = request.Context?.User }
                };
                // The reply carries the failed request's Id, so the client can match the error to
                // its call.
                await SendMessageAsync(context, cancellationToken, response);
            }
        }
    }

    private async Task HandleMessageCoreAsync(IOzHttpListenerContext context, CancellationToken cancellationToken, OzJsonRpcMessage message)
    {
        switch (message)
        {
            // Dispatch is by runtime type; a message that is neither a request nor a notification
            // takes the default branch below.
            case OzJsonRpcRequest request:
            {
                await HandleRequestAsync(context, cancellationToken, request);
                break;
            }

            case OzJsonRpcNotification notification:
            {
                await HandleNotificationAsync(context, cancellationToken, notification);
                break;
            }

            default:
            {
                LogWarn(context, message.Context?.User, $"Received unexpected {message.GetType().Name} message type.");

                await WriteJsonRpcErrorAsync(context, cancellationToken, message.Context?.User!, 500, "Internal Server Error: Unexpected message type.", -32603);
                break;
            }
        }
    }

    private static OzJsonRpcErrorDetail CreateErrorDetail(Exception ex)
    {
        if (ex is OzMcpProtocolException pce)
        {
            // Protocol exceptions keep their own code, such as MethodNotFound or InvalidParams.
            // Any other exception becomes -32603 with its message passed to the client.
            return new OzJsonRpcErrorDetail { Code = (int)pce.Code, Message = pce.Message };
        }
        return new OzJsonRpcErrorDetail { Code = -32603, Message = ex.Message };
    }

    #endregion


    #region MCP_Notifications

    private async Task HandleNotificationAsync(IOzHttpListenerContext context, CancellationToken cancellationToken, OzJsonRpcNotification notification)
    {
        // The notification's content is not examined; it is acknowledged with 202 and no body.
        context.Response.StatusCode = 202;
        context.Response.Close();
    }

    #endregion

    /// <summary>
    /// Field initializers run before the constructor body, so this dictionary exists when
    /// ConfigureInitialize and the others fill it.
    /// </summary>
    readonly OzMcpRequestHandlers _requestHandlers = new();

    #region MCP_Requests

    private async Task HandleRequestAsync(IOzHttpListenerContext context, CancellationToken cancellationToken, OzJsonRpcRequest request)
    {
        try
        {
            LogInfo(context, request.Context?.User, $"'{request.Method}' request handler called.");

            // An unknown method is thrown as MethodNotFound. The catch below rethrows it, and
            // HandleMessageAsync turns it into an error reply.
            if (!_requestHandlers.TryGetValue(request.Method, out var handler))
            {
                LogWarn(context, request.Context?.User, $"'{request.Method}' request handler not found.");
                throw new OzMcpProtocolException(OzMcpErrorCode.MethodNotFound, $"'{request.Method}' request handler not found.");
            }
            // The handler's result becomes the Result of a response that echoes the request Id.
            var result = await handler(request, cancellationToken);
            var response = new OzJsonRpcResponse
            {
                Id = request.Id,
                Result = result,
                Context = request.Context,
            };
            await SendMessageAsync(context, cancellationToken, response);

            LogInfo(context, request.Context?.User, $"'{request.Method}' request handler completed.");
        }
        catch (Exception ex)
        {
            LogError(context, request.Context?.User, $"'{request.Method}' request handler has failed.", ex);
            // Rethrown after logging so HandleMessageAsync can build the JSON-RPC error reply with
            // the right code.
            throw;
        }
    }

    private void ConfigureInitialize()
    {
        // initialize always answers with LatestProtocolVersion and a tools capability. ListChanged
        // is false because this server never announces changes to its tool list.
        _requestHandlers.Set(
            "initialize",
            (request, context, cancellationToken) => ValueTask.FromResult(new OzMcpInitializeResult
            {
                ProtocolVersion = LatestProtocolVersion,
                Capabilities = new()
                {
                    Tools = new() { ListChanged = false },
                },
                Instructions = Instructions,
                ServerInfo = ServerInfo
            }),
            OzMcpJsonSerializerContext.Default.OzMcpInitializeRequestParams,
            OzMcpJsonSerializerContext.Default.OzMcpInitializeResult);
    }

    private void ConfigurePing()
    {
        // ping takes any JSON params and returns an empty result.
        _requestHandlers.Set(
            "ping",
            (request, context, cancellationToken) => ValueTask.FromResult(new OzMcpPingResult()),
            OzMcpJsonSerializerContext.Default.JsonNode,
            OzMcpJsonSerializerContext.Default.OzMcpPingResult);
    }

    private void ConfigureTools()
    {
        _requestHandlers.Set(
            "tools/list",
            (request, context, cancellationToken) =>
            {
                // Descriptions are returned in the order the tools were added.
                var tools = _tools.Select(t => t.Description).ToArray();

                return ValueTask.FromResult(new OzMcpListToolsResult
                {
                    Tools = tools,
                });
            },
            OzMcpJsonSerializerContext.Default.OzMcpListToolsRequestParams,
            OzMcpJsonSerializerContext.Default.OzMcpListToolsResult);

        _requestHandlers.Set(
            "tools/call",
            (request, context, cancellationToken) =>
            {
                // The name is matched case-sensitively, and the first match wins. An unknown name
                // is thrown as InvalidParams, which becomes a JSON-RPC error reply.
                var tool = _tools.Find(t => t.Description.Name == request.Name);
                if (tool is null)
                {
                    throw new OzMcpProtocolException(OzMcpErrorCode.InvalidParams, $"Unknown tool: {request.Name}");
                }
                // HandleToolCall runs synchronously, and its result is wrapped in an already
                // completed ValueTask.
                return ValueTask.FromResult(tool.HandleToolCall(request.Arguments, context));
            },
            OzMcpJsonSerializerContext.Default.OzMcpCallToolRequestParams,
            OzMcpJsonSerializerContext.Default.OzMcpCallToolResult);
    }

    #endregion MCP_Requests

    /// <summary>
    /// The header values accepted by ValidateProtocolVersionHeader, matched exactly and
    /// case-sensitively.
    /// </summary>
    static readonly HashSet<string> SupportedProtocolVersions = new()
    {
        "2025-03-26",
        "2025-06-18",
        LatestProtocolVersion // 2025-11-25
    };

    #region Logging

    private void LogInfo(IOzHttpListenerContext context, OzC? user, string message)
    {
        Log(context, user, LogLevel.Information, message);
    }

    private void LogWarn(IOzHttpListenerContext context, OzC? user, string message)
    {
        Log(context, user, LogLevel.Warning, message);
    }

    private void LogError(IOzHttpListenerContext context, OzC? user, string message, Exception? exception)
    {
        if (exception != null)
        {
            // Only the exception message is appended; the stack trace is not logged.
            Log(context, user, LogLevel.Error, message + " " + exception.Message);
        }
        else
        {
            Log(context, user, LogLevel.Error, message);
        }
    }

    private void Log(IOzHttpListenerContext context, OzC? user, LogLevel level, string message)
    {
        // The client's remote endpoint is recorded with each log entry.
        var remote = context.Request.RemoteEndPoint.ToString();

        OzLogger.Log(LogSource, level, remote, message);

        // The user's own log gets a copy only when that user allows communication logging.
        if (user != null && user.CanLogCommunication)
        {
            OzLogger.Log(user.LogSource, level, remote, message);
        }
    }


    private void LogRequest(IOzHttpListenerContext context, OzC? user)
    {
        var remote = context.Request.RemoteEndPoint.ToString();
        // The request is rebuilt as raw HTTP text: request line, headers, a blank line, then the
        // body.
        var requestString = BuildRequestString(context);

        if (LogHttpRequests)
        {
            OzLogger.Log(LogSource, LogLevel.Information, $"{remote} -->", requestString);
        }

        if (user != null && user.CanLogCommunication)
        {
            OzLogger.Log(user.LogSource, LogLevel.Information, $"{remote} -->", requestString);
        }
    }

    private void LogResponse(IOzHttpListenerContext context, OzC? user, string? body = null)
    {
        var remote = context.Request.RemoteEndPoint.ToString();
        var responseString = BuildResponseString(context, body);

        if (LogHttpRequests)
        {
            OzLogger.Log(LogSource, LogLevel.Information, $"{remote} <--", responseString);
        }

        if (user != null && user.CanLogCommunication)
        {
            OzLogger.Log(user.LogSource, LogLevel.Information, $"{remote} <--", responseString);
        }
    }

    private static string BuildRequestString(IOzHttpListenerContext context)
    {
        IOzHttpListenerRequest request = context.Request;

        StringBuilder sb = new();

        try
        {
            sb.Append($"{request.HttpMethod} {request.RawUrl} HTTP/{request.ProtocolVersion}\r\n");

            foreach (string key in request.Headers.AllKeys)
            {
                // The Authorization value is replaced with "***", so credentials never reach
                // either log.
                var value = string.Equals(key, "Authorization", StringComparison.OrdinalIgnoreCase) ? "***" : request.Headers[key];
                sb.Append($"{key}: {value}\r\n");
            }
            sb.Append("\r\n");

            if (request.HasEntityBody)
            {
                using var memoryStream = new MemoryStream();

                request.InputStreamCopy.CopyTo(memoryStream);

                byte[] copiedBytes = memoryStream.ToArray();

                // The body is decoded with the request's declared content encoding.
                string copiedText = request.ContentEncoding.GetString(copiedBytes);

                sb.Append(copiedText);
            }
        }
        catch
        {
            // Ignore
        }

        // A failure part-way through is swallowed, and whatever text was built so far is returned.
        return sb.ToString();
    }

    private static string BuildResponseString(IOzHttpListenerContext context, string? body = null)
    {
        IOzHttpListenerResponse response = context.Response;

        StringBuilder sb = new();

        try
        {
            sb.Append($"HTTP/{response.ProtocolVersion} {response.StatusCode} {response.StatusDescription}\r\n");

            foreach (string key in response.Headers.AllKeys)
            {
                sb.Append($"{key}: {response.Headers.Get(key)}\r\n");
            }
            sb.Append("\r\n");

            // The body text comes from the caller, because the response stream has already been
            // written and closed by then.
            if (!string.IsNullOrEmpty(body))
            {
                sb.Append(body);
            }
        }
        catch
        {
            // Ignore
        }

        return sb.ToString();
    }

    private bool ValidateProtocolVersionHeader(IOzHttpListenerContext context, out string? errorMessage)
    {
        var protocolVersionHeader = context.Request.Headers["MCP-Protocol-Version"];
        // An empty header is treated the same as a missing one.
        if (!string.IsNullOrEmpty(protocolVersionHeader) && !SupportedProtocolVersions.Contains(protocolVersionHeader))
        {
            errorMessage = $"Bad Request: The MCP-Protocol-Version header value '{protocolVersionHeader}' is not supported.";
            return false;
        }
        errorMessage = null;
        return true;
    }

    #endregion

    #region ServerConfiguration

    /// <summary>
    /// Tools must be added before HandleContextAsync is called. Duplicates are not checked, so with
    /// two tools of the same name, tools/call always uses the first one added.
    /// </summary>
    public void AddTool(IOzMcpServerTool tool)
    {
        _tools.Add(tool);
    }

    #endregion
}
