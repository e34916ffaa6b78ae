/*
 * Turns one incoming HTTP request into a JSON API response and then writes the request to the
 * logs. Response builds a context from the request, and ExecuteWithBoundary fills in that
 * context's route and user before the matched endpoint runs. Any exception is turned into a JSON
 * error result instead of escaping. ApplyHttpResponse writes the status code and headers onto the
 * listener response and returns the body. LogRequest runs last so it can record the final status
 * code. It writes a summary line and, when the user or the web server turns it on, the full
 * request and response text.
 */
using System;
using System.Text;
using Ozeki.HttpApiV2.Models;

namespace Ozeki;

public class OzHttpApiV2 : OzManagedItem
{
    private const string JsonContentType = "application/json";
    
    /// <summary>
    /// Link to the request filter layer; its Srv gives the web server log source and configuration
    /// used by the logging methods. While null, the web server summary is not logged, and neither
    /// are the global traces or the fallback error source.
    /// </summary>
    public OzHttpRequestFilterApi? RequestFilterApi;
    public OzConf_AuthProvider? Conf_AuthProvider;
    public OzConf_HttpApi? Conf_HttpApi;

    /// <summary>
    /// Created once in the constructor and reused for every request that this instance handles.
    /// </summary>
    private readonly OzHttpApiV2Router _router;
    private readonly OzHttpApiV2Authenticator _authenticator;

    /// <summary>
    /// Log source for global request and response traces; while it is null those traces are skipped
    /// even when LogHttpRequests is on.
    /// </summary>
    public OzLogSource? LogsourceHttpRequest;

    public OzHttpApiV2(OzConf_AuthProvider conf_AuthProvider, OzConf_HttpApi conf_HttpApi)
    {
        this.Conf_AuthProvider = conf_AuthProvider;
        this.Conf_HttpApi = conf_HttpApi;

        this._router = new OzHttpApiV2Router();
        this._authenticator = new OzHttpApiV2Authenticator(conf_AuthProvider);
    }

    public OzHttpResp Response(OzHttpRequestParamsBasic req)
    {
        ArgumentNullException.ThrowIfNull(req, nameof(req));

        // The context carries the raw request, route and user through every later step, including
        // logging.
        OzHttpApiV2Context context = new OzHttpApiV2Context(req);

        // 1. Execute routing and endpoint logic within a robust boundary
        OzHttpApiV2EndpointResult result = ExecuteWithBoundary(context);

        // 2. Populate Ozeki-specific HTTP response
        OzHttpResp resp = ApplyHttpResponse(context, result);

        // 3. Conditional comprehensive audit logging
        LogRequest(context, resp, result.StatusCode);

        return resp;
    }

    /// <summary>
    /// Returns a result in every case: the endpoint's own result, a typed error with that
    /// exception's code, or a generic 500.
    /// </summary>
    private OzHttpApiV2EndpointResult ExecuteWithBoundary(OzHttpApiV2Context context)
    {
        try
        {
            // Resolve route match and metadata
            context.Route = this._router.MatchRoute(context.HttpMethod, context.Path);

            // Authenticate credentials and inject the active user context
            context.User = this._authenticator.AuthenticateAndResolveUser(context);

            // Delegate execution to the concrete endpoint strategy
            return context.Route.Endpoint.Execute(context);
        }
        catch (OzHttpApiV2Exception ex)
        {
            // Serialize typed domain exceptions
            string jsonBody = OzHttpApiV2Json.Serialize(ex.ToApiErrorResponse());
            // Error results carry no custom headers, so ApplyCustomHeaders adds nothing for them.
            return new OzHttpApiV2EndpointResult(ex.Code, jsonBody, null);
        }
        catch (Exception ex)
        {
            LogUnexpectedException(ex);
            // A generic text is sent back to the client as the error detail; the exception
            // message is only logged.
            var errorResponse = CreateInternalServerError();
            return new OzHttpApiV2EndpointResult(500, OzHttpApiV2Json.Serialize(errorResponse), null);
        }
    }

    /// <summary>
    /// The status code is written to the listener response even when there is no body, so a status
    /// such as 204 still reaches the client.
    /// </summary>
    private static OzHttpResp ApplyHttpResponse(OzHttpApiV2Context context, OzHttpApiV2EndpointResult result)
    {
        var listenerResponse = context.RawRequest.Context.Response;
        listenerResponse.StatusCode = result.StatusCode;

        ApplyCustomHeaders(listenerResponse, result.Headers);

        if (string.IsNullOrEmpty(result.JsonBody))
        {
            // A null or empty body returns OzHttpResp.Empty, and no Content-Type is set on the
            // listener response.
            return OzHttpResp.Empty;
        }

        // The content type is set both on the listener response and on the returned object;
        // FormatResponseTrace later reads the returned object.
        listenerResponse.ContentType = JsonContentType;

        return new OzHttpResp
        {
            ContentType = JsonContentType,
            Body = result.JsonBody
        };
    }

    private static void ApplyCustomHeaders(IOzHttpListenerResponse response, System.Collections.Generic.IReadOnlyDictionary<string, string>? headers)
    {
        if (headers == null)
        {
            return;
        }

        foreach (var (key, value) in headers)
        {
            // Headers are added one by one in the dictionary's order after the status code has
            // been set.
            response.AddHeader(key, value);
        }
    }

    private static OzApiErrorResponse CreateInternalServerError()
    {
        return new OzApiErrorResponse(
            new OzApiErrorDetail(
                Code: 500,
                Message: "An unexpected server error occurred while processing the request.",
                Resolution: "Retry the request later or contact system administrator if the issue persists.",
                Timestamp: DateTimeOffset.Now
            )
        );
    }

    public OzLogSource? LogSource
    {
        // Passes through to the managed item's M.LogSource; LogUnexpectedException uses it when
        // the web server has no log source.
        get => this.M.LogSource;
        set => this.M.LogSource = value;
    }

    private void LogUnexpectedException(Exception ex)
    {
        var source = RequestFilterApi?.Srv?.LogSource ?? LogSource;
        if (source != null)
        {
            // Only the exception message is logged, with no stack trace.
            OzLogger.Log(source, LogLevel.Error, "HTTP API V2 unhandled exception: " + ex.Message);
        }
    }

    private void LogRequest(OzHttpApiV2Context context, OzHttpResp resp, int statusCode)
    {
        string summary = FormatLogSummary(context);

        var webServerSource = RequestFilterApi?.Srv?.LogSource;
        if (webServerSource != null)
        {
            OzLogger.Log(webServerSource, LogLevel.Info, $"{summary}, handled by: {context.User?.ID ?? "Unauthenticated user"}");
        }

        if (context.User != null)
        {
            // The same summary also goes to the authenticated user's own log, without the handler
            // suffix.
            OzLogger.Log(context.User.LogSource, LogLevel.Info, summary);
        }

        LogCommunicationDetails(context, resp, statusCode);
    }

    private void LogCommunicationDetails(OzHttpApiV2Context context, OzHttpResp resp, int statusCode)
    {
        bool userLogEnabled = context.User?.CanLogCommunication == true;
        bool globalHttpLogEnabled = RequestFilterApi?.Srv?.Conf_WebServer?.LogHttpRequests == true;

        // Either the per-user flag or the web server's LogHttpRequests flag is enough; if neither
        // is on, the traces are never built.
        if (!userLogEnabled && !globalHttpLogEnabled)
        {
            return;
        }

        // The trace texts are built once and written to each log that is enabled.
        string remoteEndpoint = GetRemoteEndpointString(context);
        string reqText = FormatRequestTrace(context);
        string respText = FormatResponseTrace(resp, statusCode);

        if (userLogEnabled && context.User != null)
        {
            WriteCommunicationPair(context.User.LogSource, remoteEndpoint, reqText, respText);
        }

        if (globalHttpLogEnabled && LogsourceHttpRequest != null)
        {
            WriteCommunicationPair(LogsourceHttpRequest, remoteEndpoint, reqText, respText);
        }
    }

    private static void WriteCommunicationPair(OzLogSource source, string endpoint, string reqText, string respText)
    {
        // Request and response are written as two entries, marked "--->" and "<---" after the
        // remote endpoint.
        OzLogger.Log(source, LogLevel.Info, $"{endpoint} --->", reqText, isBinary: false, isOzMessage: false);
        OzLogger.Log(source, LogLevel.Info, $"{endpoint} <---", respText, isBinary: false, isOzMessage: false);
    }

    private static string FormatLogSummary(OzHttpApiV2Context context)
    {
        var request = context.RawRequest.Context.Request;
        string remoteEndpoint = GetRemoteEndpointString(context);
        return $"Http request received from {remoteEndpoint} {request.HttpMethod} {request.RawUrl}";
    }

    private static string GetRemoteEndpointString(OzHttpApiV2Context context)
    {
        // "Unknown" stands in when the listener reports no remote endpoint.
        return context.RawRequest.Context.Request.RemoteEndPoint?.ToString() ?? "Unknown";
    }

    private static string FormatRequestTrace(OzHttpApiV2Context context)
    {
        var request = context.RawRequest.Context.Request;
        var sb = new StringBuilder();
        sb.AppendLine($"{request.HttpMethod} {request.RawUrl} HTTP/{request.ProtocolVersion}");
        sb.AppendLine(request.Headers?.ToString() ?? string.Empty);
        if (!string.IsNullOrEmpty(context.RawBody))
        {
            sb.AppendLine(context.RawBody);
        }
        return sb.ToString();
    }

    private static string FormatResponseTrace(OzHttpResp resp, int statusCode)
    {
        var sb = new StringBuilder();

        // The status line always says HTTP/1.1, whatever protocol version the request used.
        sb.AppendLine($"HTTP/1.1 {statusCode}");

        if (!string.IsNullOrEmpty(resp.ContentType))
        {
            sb.AppendLine($"Content-Type: {resp.ContentType}");
        }

        // A blank line separates the header section from the body, as in an HTTP message.
        sb.AppendLine();

        if (!string.IsNullOrEmpty(resp.Body))
        {
            sb.AppendLine(resp.Body);
        }

        return sb.ToString();
    }
}
