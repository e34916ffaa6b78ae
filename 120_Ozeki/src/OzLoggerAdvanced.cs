using System;

namespace Ozeki
{
    /// <summary>
    /// Logging helpers: exceptions (the message and the exception text as an error, the stack
    /// trace at debug level) and debug lines, to the default log source when none is given.
    /// </summary>
    public static class OzLoggerAdvanced
    {
        public static void LogException(OzLogSource logSource, Exception ex, string message)
        {
            OzLogger.Log(logSource, LogLevel.Error, message + ex.Message);
            OzLogger.Log(logSource, LogLevel.Debug, ex.ToString());
        }

        public static void LogException(Exception ex, string message)
        {
            LogException(OzLogger.DefaultLogSource, ex, message);
        }

        /// <summary>
        /// Logs a received HTTP request: the sender, the request line, the headers and the body.
        /// </summary>
        public static void LogHttpRequest(OzLogSource logSource, IOzHttpListenerContext context)
        {
            IOzHttpListenerRequest request = context.Request;
            string body = "";
            if (request.HasEntityBody)
            {
                using (var reader = new System.IO.StreamReader(request.InputStreamCopy, request.ContentEncoding ?? System.Text.Encoding.UTF8))
                    body = reader.ReadToEnd();
            }
            OzLogger.Log(logSource, LogLevel.Information, "HTTP request received from " + request.RemoteEndPoint + Environment.NewLine +
                "<- " + request.HttpMethod + " " + request.RawUrl + " HTTP/" + request.ProtocolVersion + Environment.NewLine +
                request.Headers + (body.Length > 0 ? Environment.NewLine + body : ""));
        }

        /// <summary>
        /// Logs the HTTP response returned: the receiver, the status, the headers and the body.
        /// </summary>
        public static void LogHttpResponse(OzLogSource logSource, IOzHttpListenerContext context, string response)
        {
            OzLogger.Log(logSource, LogLevel.Information, "Returning HTTP response to " + context.Request.RemoteEndPoint + Environment.NewLine +
                "-> HTTP/" + context.Response.ProtocolVersion + " " + context.Response.StatusCode + " " + context.Response.StatusDescription + Environment.NewLine +
                context.Response.Headers + Environment.NewLine + response);
        }

        public static void LogDebug(string message)
        {
            OzLogger.Log(OzLogger.DefaultLogSource, LogLevel.Debug, message);
        }
    }
}
