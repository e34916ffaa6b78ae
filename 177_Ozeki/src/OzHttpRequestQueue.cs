using System;

namespace Ozeki
{
    /// <summary>
    /// Answers of the web server's request handling that the request filters share.
    /// </summary>
    public static class OzHttpRequestQueue
    {
        /// <summary>
        /// Ends the request with the status code and an empty body.
        /// </summary>
        public static void WriteEmptyResponse(int statusCode, IOzHttpListenerContext context)
        {
            try
            {
                context.Response.StatusCode = statusCode;
                context.Response.ContentLength64 = 0;
            }
            catch (InvalidOperationException)
            {
                // Its headers went out already (a stream whose browser left): it is only dropped.
                context.Response.Abort();
                return;
            }
            context.Response.Close();
        }

        /// <summary>
        /// Ends the request with the status code already set on the response (200 when none was
        /// set) and an empty body.
        /// </summary>
        public static void WriteEmptyResponse(IOzHttpListenerContext context)
        {
            WriteEmptyResponse(context.Response.StatusCode, context);
        }
    }
}
