/*
 * Serves one HTTP API v2 request from start to finish. Response builds a context,
 * ExecuteWithBoundary matches the route, authenticates the user and runs the endpoint,
 * ApplyHttpResponse writes the status, headers and body to the listener response, and LogRequest
 * records the exchange. Any exception from route matching, authentication or the endpoint becomes
 * an OzHttpApiV2EndpointResult that carries a serialized error, so errors are written and logged
 * like normal results. File results and media requests are written and closed directly on the
 * listener response, while plain JSON results are returned in an OzHttpResp. Route and User are
 * stored on the shared context, and the logging methods read them later.
 */
using Ozeki.HttpApiV2.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Ozeki;

public class OzHttpApiV2 : OzManagedItem
{
    private const string JsonContentType = "application/json";
    /// <summary>
    /// A 64 KiB buffer size, used both when opening the file stream and when copying it to the
    /// output.
    /// </summary>
    private const int FileStreamBufferSize = 64 * 1024;

    /// <summary>
    /// May be null. In that case the expected server mode falls back to the enum default, and the
    /// server-level summary and trace logging are skipped.
    /// </summary>
    public OzHttpRequestFilterApi? RequestFilterApi;
    public OzConf_AuthProvider Conf_AuthProvider;
    public OzConf_HttpApi Conf_HttpApi;

    private readonly OzHttpApiV2Router _router;
    private readonly OzHttpApiV2Authenticator _authenticator;
    /// <summary>
    /// Receives full request and response traces when the web server config enables
    /// LogHttpRequests. While it is null, those traces are dropped.
    /// </summary>
    public OzLogSource? LogsourceHttpRequest;

    public OzHttpApiV2(OzConf_AuthProvider conf_AuthProvider, OzConf_HttpApi conf_HttpApi)
    {
        Conf_AuthProvider = conf_AuthProvider;
        Conf_HttpApi = conf_HttpApi;
        _router = new OzHttpApiV2Router();
        _authenticator = new OzHttpApiV2Authenticator(conf_AuthProvider);
    }

    /// <summary>
    /// The endpoint result must exist before the listener response is written. Logging comes last
    /// so it can see the resolved user and the final body. A null req throws before anything is
    /// written.
    /// </summary>
    public OzHttpResp Response(OzHttpRequestParamsBasic req)
    {
        ArgumentNullException.ThrowIfNull(req);

        OzHttpApiV2Context context = new(req);
        OzHttpApiV2EndpointResult result = ExecuteWithBoundary(context);
        OzHttpResp resp = ApplyHttpResponse(context, result);
        LogRequest(context, resp, result);

        return resp;
    }

    private OzHttpApiV2EndpointResult ExecuteWithBoundary(OzHttpApiV2Context context)
    {
        try
        {
            // Routing comes first, so an unknown path fails before any authentication. The route
            // is set on the context before the authenticator receives it.
            context.Route = _router.MatchRoute(context.HttpMethod, context.Path);

            OzHttpServerMode expectedMode = RequestFilterApi?.ExpectedHttpServerMode ?? default;
            context.User = _authenticator.AuthenticateAndResolveUser(context, expectedMode);

            return context.Route.Endpoint.Execute(context);
        }
        catch (OzHttpApiV2Exception ex)
        {
            // The exception's own Code becomes the HTTP status. The body is its error response as
            // JSON, with no custom headers and no file.
            OzApiErrorResponse error = ex.ToApiErrorResponse();
            string json = OzHttpApiV2Json.Serialize(error);
            return new OzHttpApiV2EndpointResult(ex.Code, json, null, default);
        }
        catch (Exception ex)
        {
            LogUnexpectedException(ex);
            // Any other exception is logged and becomes a 500 with generic text as the details;
            // its message is only logged.
            OzApiErrorResponse error = CreateInternalServerError();
            string json = OzHttpApiV2Json.Serialize(error);
            return new OzHttpApiV2EndpointResult(500, json, null, default);
        }
    }

    /// <summary>
    /// Cases are checked in this order: a file result is streamed, then a media request writes its
    /// JSON directly, then an empty body gives OzHttpResp.Empty, and otherwise the JSON is returned
    /// to the caller. Cache-Control: no-store and the custom headers are added before any branch,
    /// so media error responses and file responses get them too.
    /// </summary>
    private static OzHttpResp ApplyHttpResponse(OzHttpApiV2Context context, OzHttpApiV2EndpointResult result)
    {
        IOzHttpListenerResponse response = context.RawRequest.Context.Response;
        response.StatusCode = result.StatusCode;
        if (context.IsMediaRequest)
        {
            response.AddHeader("Cache-Control", "no-store");
        }

        ApplyCustomHeaders(response, result.Headers);

        if (result.File.HasValue)
        {
            return StreamFileResponse(response, result.File.Value);
        }

        if (context.IsMediaRequest)
        {
            return WriteMediaResponseDirect(response, result.JsonBody);
        }

        if (string.IsNullOrEmpty(result.JsonBody))
        {
            return OzHttpResp.Empty;
        }

        // The content type is set on both the listener response and the returned OzHttpResp. The
        // body itself is not written here; it is only returned.
        response.ContentType = JsonContentType;
        return new OzHttpResp
        {
            ContentType = JsonContentType,
            Body = result.JsonBody
        };
    }

    /// <summary>
    /// Writes the UTF-8 bytes with an exact Content-Length and then closes the response. For
    /// example, "{}" gives ContentLength64 = 2. The returned OzHttpResp only mirrors what was sent,
    /// so the response trace can include the body. A null or empty body just closes the response.
    /// </summary>
    private static OzHttpResp WriteMediaResponseDirect(IOzHttpListenerResponse response, string? jsonBody)
    {
        if (string.IsNullOrEmpty(jsonBody))
        {
            response.Close();
            return OzHttpResp.Empty;
        }

        byte[] buffer = Encoding.UTF8.GetBytes(jsonBody);
        response.ContentType = JsonContentType;
        response.ContentLength64 = buffer.Length;
        response.OutputStream.Write(buffer, 0, buffer.Length);
        response.Close();
        return new OzHttpResp
        {
            ContentType = JsonContentType,
            Body = jsonBody
        };
    }

    /// <summary>
    /// The file is opened read-only and other readers may still open it. Content-Length comes from
    /// the file length before copying. OzHttpResp.Empty is returned because the body has already
    /// gone out on the stream.
    /// </summary>
    private static OzHttpResp StreamFileResponse(
        IOzHttpListenerResponse response,
        OzHttpApiV2FileResponse fileResponse)
    {
        using FileStream stream = new(
            fileResponse.FilePath,
            FileMode.Open,
            FileAccess.Read,
            FileShare.Read,
            FileStreamBufferSize,
            FileOptions.SequentialScan);

        response.ContentType = fileResponse.ContentType;
        response.ContentLength64 = stream.Length;
        stream.CopyTo(response.OutputStream, FileStreamBufferSize);
        response.Close();

        return OzHttpResp.Empty;
    }

    private static void ApplyCustomHeaders(IOzHttpListenerResponse response, IReadOnlyDictionary<string, string>? headers)
    {
        // Null means there are no extra headers. Otherwise each pair is added in the dictionary's
        // enumeration order.
        if (headers == null) return;
        foreach ((string key, string value) in headers)
        {
            response.AddHeader(key, value);
        }
    }

    private static OzApiErrorResponse CreateInternalServerError()
    {
        return new OzApiErrorResponse(new OzApiErrorDetail(
            Code: 500,
            Description: "An unexpected server error occurred while processing the request.",
            Action: "Retry the request later or contact system administrator if the issue persists.",
            Timestamp: DateTimeOffset.Now));
    }

    public OzLogSource? LogSource
    {
        // Used as the fallback log target in LogUnexpectedException.
        get => M.LogSource;
        set => M.LogSource = value;
    }

    private void LogUnexpectedException(Exception ex)
    {
        // Prefers the server's log source over this item's own. If both are null, nothing is
        // logged. Only the exception message is recorded.
        OzLogSource? source = RequestFilterApi?.Srv?.LogSource ?? LogSource;
        if (source != null)
        {
            OzLogger.Log(source, LogLevel.Error, "HTTP API V2 unhandled exception: " + ex.Message);
        }
    }

    /// <summary>
    /// The summary goes to the server log together with the user ID, or "Unauthenticated user".
    /// When a user was resolved, the summary also goes to that user's own log, without the ID.
    /// </summary>
    private void LogRequest(OzHttpApiV2Context context, OzHttpResp resp, OzHttpApiV2EndpointResult result)
    {
        string summary = FormatLogSummary(context);
        OzLogSource? log = RequestFilterApi?.Srv?.LogSource;
        if (log != null)
        {
            OzLogger.Log(log, LogLevel.Success, summary + ", handled by: " + (context.User?.ID ?? "Unauthenticated user"));
        }

        if (context.User != null)
        {
            OzLogger.Log(context.User.LogSource, LogLevel.Success, summary);
        }

        LogCommunicationDetails(context, resp, result);
    }

    private void LogCommunicationDetails(OzHttpApiV2Context context, OzHttpResp resp, OzHttpApiV2EndpointResult result)
    {
        // per-user logging
        OzC? user = context.User;
        bool hasLogger = user != null && user.CanLogCommunication;
        bool serverLogging = RequestFilterApi?.WebServerConfig?.LogHttpRequests == true;
        // Trace text is built only when at least one target wants it, so ordinary requests skip
        // the string building.
        if (!hasLogger && !serverLogging) return;

        // prepare data
        string endpoint = context.RemoteEndpoint;
        string reqText = FormatRequestTrace(context);
        string respText = FormatResponseTrace(resp, result);

        // logging: user
        if (hasLogger && user != null)
        {
            WriteCommunicationPair(user.LogSource, endpoint, reqText, respText);
        }

        // logging: server
        if (serverLogging && LogsourceHttpRequest != null)
        {
            WriteCommunicationPair(LogsourceHttpRequest, endpoint, reqText, respText);
        }
    }

    private static void WriteCommunicationPair(OzLogSource source, string endpoint, string reqText, string respText)
    {
        // Written as two entries: "--->" marks the request and "<---" marks the response.
        OzLogger.Log(source, LogLevel.Success, endpoint + " --->", reqText, false, false);
        OzLogger.Log(source, LogLevel.Success, endpoint + " <---", respText, false, false);
    }

    private static string FormatLogSummary(OzHttpApiV2Context context)
    {
        return $"Http request received from {context.RemoteEndpoint} {context.HttpMethod} {context.RawUrl}";
    }

    private static string FormatRequestTrace(OzHttpApiV2Context context)
    {
        StringBuilder sb = new();

        sb.AppendLine($"{context.HttpMethod} {context.RawUrl} HTTP/{context.ProtocolVersion}");
        sb.AppendLine(context.RequestHeaders);
        // The body is added only when IsRawBodyCreated is true. Otherwise the trace holds just the
        // request line and headers.
        if (context.IsRawBodyCreated)
        {
            string body = context.RawBody;
            if (!string.IsNullOrEmpty(body))
            {
                sb.AppendLine(body);
            }
        }

        return sb.ToString();
    }

    private static string FormatResponseTrace(OzHttpResp resp, OzHttpApiV2EndpointResult result)
    {
        StringBuilder sb = new();

        // The status line always says HTTP/1.1, whatever the request's protocol version.
        sb.AppendLine($"HTTP/1.1 {result.StatusCode}");

        // For a streamed file, the content type comes from the file. Otherwise it comes from resp.
        // Cache-Control is not listed, because only result.Headers are written.
        var contentType = result.File?.ContentType ?? resp.ContentType;
        if (!string.IsNullOrEmpty(contentType))
        {
            sb.AppendLine($"Content-Type: {contentType}");
        }

        if (result.Headers != null)
        {
            foreach ((string key, string value) in result.Headers)
            {
                sb.AppendLine($"{key}: {value}");
            }
        }

        // A blank line separates the headers from the body, as in an HTTP message.
        sb.AppendLine();

        // File responses never include a body in the trace.
        if (!result.File.HasValue && !string.IsNullOrEmpty(resp.Body))
        {
            sb.AppendLine(resp.Body);
        }

        return sb.ToString();
    }
}
