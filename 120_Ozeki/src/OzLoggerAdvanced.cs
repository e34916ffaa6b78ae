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

        public static void LogDebug(string message)
        {
            OzLogger.Log(OzLogger.DefaultLogSource, LogLevel.Debug, message);
        }

        public static void LogDebug(OzLogSource logSource, string message)
        {
            OzLogger.Log(logSource, LogLevel.Debug, message);
        }

        /// <summary>
        /// Logs an HTTP request of a connection that logs its communication: the client, the
        /// method, the URL and the headers.
        /// </summary>
        public static void LogHttpRequest(OzLogSource logSource, IOzHttpListenerContext context)
        {
            var r = context?.Request;
            if (r == null)
                return;

            var sb = new System.Text.StringBuilder();
            sb.Append("HTTP request from ").Append(r.RemoteEndPoint).Append(": ")
              .Append(r.HttpMethod).Append(' ').Append(r.RawUrl);
            if (r.Headers != null)
                foreach (string key in r.Headers.AllKeys)
                    sb.Append(Environment.NewLine).Append(key).Append(": ").Append(r.Headers[key]);
            OzLogger.Log(logSource, LogLevel.Info, sb.ToString());
        }

        /// <summary>
        /// Logs the response given to an HTTP request: the client, the status code and the body.
        /// </summary>
        public static void LogHttpResponse(OzLogSource logSource, IOzHttpListenerContext context, string response)
        {
            if (context == null)
                return;

            OzLogger.Log(logSource, LogLevel.Info, "HTTP response to " + context.Request?.RemoteEndPoint + ": "
                + context.Response?.StatusCode + Environment.NewLine + response);
        }
    }
}
