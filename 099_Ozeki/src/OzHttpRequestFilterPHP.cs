/*
 * Serves .php requests by running the configured PHP executable as a CGI process, and serves
 * static assets under the ozeki paths straight from the web root. ProcessHttpRequest decides
 * whether this filter takes the request. servePHPContent and ResponseFromPHP turn failures into a
 * response, so a taken request is always answered. ResponseFromPHPSafe runs the pipeline: read the
 * body, build the CGI environment, start PHP, pipe the body to stdin and read all of stdout. It
 * then splits PHP's header block from the body and copies both onto the HTTP response. The
 * ModifyPHPRequest hook lets other code add to the environment just before PHP starts.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Diagnostics;

using Ozeki;

namespace Ozeki
{
    public class OzHttpRequestFilterPHP : OzHttpRequestFilter
    {
        private static object snyc = new object();

        public override string Name
        {
            get
            {
                return "PHP";
            }
        }

        /// <summary>
        /// Path of the PHP executable; while it is null or empty the filter declines every request.
        /// </summary>
        public string PHPExe
        {
            get;
            set;
        }
        /// <summary>
        /// Folder that request paths are resolved against; it is also the PHP working directory and
        /// DOCUMENT_ROOT.
        /// </summary>
        public string WWWRoot
        {
            get;
            set;
        }
        /// <summary>
        /// Hook run after all standard CGI variables are set, so it can add to them;
        /// OzMyOzekiIntegration.IntegrateOzeki10UsersAndSessions has this signature.
        /// </summary>
        public delegate void ModifyPHPRequestFunction(IOzHttpListenerContext context, ProcessStartInfo psi);
        public ModifyPHPRequestFunction ModifyPHPRequest;
        /// <summary>
        /// Returns false so the next filter can handle the request, and true once a response has
        /// been written.
        /// </summary>
        public override bool ProcessHttpRequest(IOzHttpListenerContext context)
        {

            string extension;
            string requestPath;

            if (string.IsNullOrEmpty(this.PHPExe))
            {
                return false;
            }

            string rawUrl = context.Request.RawUrl.ToString();

            // extract path and extension
            requestPath = GetFilePath(context);
            extension = OzEmbeddedResource.GetExtension(requestPath);
            // Paths with no extension, such as a bare folder, are left to other filters.
            if (string.IsNullOrEmpty(extension))
            {
                return false;
            }

            // requestPath has no leading slash (see GetFilePath), so this matches URLs such as
            // /ozeki/style.css; other extensions under these paths fall through to the .php check.
            if (requestPath.StartsWith("ozeki") || requestPath.StartsWith("ozekiservices"))
            {
                if (extension == ".css" || extension == ".png" || extension == ".jpg" || extension == ".svg" || extension == ".js" || extension == ".map")
                {
                    return OzHttpRequestFilterStaticContent.ResponseFromWWWRoot(context, WWWRoot, requestPath);
                }
            }

            if (extension != ".php")
            {
                return false;
            }

            string endpoint = context.Request.RemoteEndPoint.ToString();
            // TickCount is in milliseconds, so the difference is the time spent running PHP and
            // writing the response; it is logged only when static request logging is on.
            int logBegin = Environment.TickCount;
            if (servePHPContent(context, requestPath, extension, rawUrl) == false)
            {
                return false;
            }
            int logEnded = Environment.TickCount - logBegin;

            if (OzFeatureLogging.ConfigOfLogging.IncludeStaticHttpRequests)
            {
                OzLogger.Log(OzFeatureWebserver.LogSourceGpc, LogLevel.Debug, "PHP request (" + endpoint + ") " + context.Request.RawUrl + " (" + logEnded + "ms)");
            }

            return true;
        }

        /// <summary>
        /// Serve local PHP Content (from file system)
        /// </summary>
        private bool servePHPContent(IOzHttpListenerContext context, string path, string extension, string url)
        {
            // Both a false result and an exception end in a 404, and the request is still reported
            // as handled, so no other filter is asked to answer it.
            try
            {
                if (ResponseFromPHP(context, path, url) == true)
                {
                    return true;
                }
                Response_404(context);
                return true;
            }
            catch (Exception ex)
            {
                Response_404(context);
                return true;
            }
        }

        /// <summary>
        /// Catches anything thrown while running PHP, including the access-denied exception from
        /// configureExecutionEnvironment. It answers in the catch block and returns true, so
        /// servePHPContent does not also send a 404.
        /// </summary>
        private bool ResponseFromPHP(IOzHttpListenerContext context, string path, string url)
        {
            try
            {
                return ResponseFromPHPSafe(context, path, url);
            }
            catch (Exception ex)
            {
                string text = ex.ToString();
                byte[] buffer = Encoding.UTF8.GetBytes(text);
                context.Response.ContentType = "text/html";
                context.Response.ContentEncoding = Encoding.UTF8;
                context.Response.OutputStream.Write(buffer, 0, buffer.Length);

                context.Response.Close();
                return true;
            }
        }

        private bool ResponseFromPHPSafe(IOzHttpListenerContext context, string requestPath, string url)
        {
            // The no-cache headers are added first, so PHP's own headers are added after them.
            SetNoCache(context);
            // read request body
            byte[] requestBody;
            // The body is read in full here because its length goes into CONTENT_LENGTH before the
            // process starts.
            getRequestBody(context, out requestBody);

            // create and configure execution environment
            ProcessStartInfo psi;
            configureExecutionEnvironment(context, requestPath, requestBody, out psi);
            logRequest(context.Request, psi);

            // create PHP execution
            using (Process process = new Process())
            {
                process.StartInfo = psi;
                process.Start();

                // write request body to standard input
                writeToStdIn(process, requestBody);

                // read from standard output
                byte[] outputBytes;
                // All of stdout is read before WaitForExit; waiting first could stall if PHP
                // filled the output pipe and blocked on writing.
                readFromStdOut(process, out outputBytes);

                process.WaitForExit();

                string header;
                string body;
                returnHttpResponse(context, outputBytes, out header, out body);

                logResponse(body);
            }

            return true;
        }

        /// <summary>
        /// Builds the process start info and the CGI variable set from the request. It throws
        /// UnauthorizedAccessException when the resolved script lies outside WWWRoot, and
        /// ResponseFromPHP catches that.
        /// </summary>
        private void configureExecutionEnvironment(IOzHttpListenerContext context, string requestPath,
                                                   byte[] requestBody, out ProcessStartInfo psi)
        {
            IOzHttpListenerRequest request = context.Request;

            // get PHP executable path
            string phpExe = PHPExe;

            // get file path, directory and name from request path
            string filePath = Path.Combine(WWWRoot, requestPath);
            // The trailing separator stops a sibling folder from passing. With WWWRoot C:\www, the
            // path C:\www2\a.php does not start with C:\www\, and a request for ..\x.php resolves
            // to C:\x.php and is refused.
            string rootFullPath = Path.GetFullPath(WWWRoot).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (Path.GetFullPath(filePath).StartsWith(rootFullPath, StringComparison.OrdinalIgnoreCase) == false)
            {
                throw new UnauthorizedAccessException("Access denied");
            }
            string directory = Path.GetDirectoryName(filePath);
            string fileName = Path.GetFileName(filePath);
            // PHP gets its own temp folder under the data directory, created when missing, and it
            // is passed below as TMPDIR and TEMP.
            string tempFolder = Path.Combine(ZenbeNex.DataDir, "Web", "PHP", "Temp");
            ZenbeNex.CreateDirIfNe(tempFolder);

            // define PHP execution
            psi = new ProcessStartInfo(phpExe);
            psi.WorkingDirectory = WWWRoot;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            // UseShellExecute must be false for stream redirection and for the
            // EnvironmentVariables set below to take effect.
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;

            // check if there is a query string in the request
            int queryStartIndex = request.RawUrl.IndexOf("?");
            // Example: /a.php?x=1&y=2 gives x=1&y=2, and a URL without ? gives an empty string.
            string queryString = queryStartIndex == -1 ? "" : request.RawUrl.Substring(queryStartIndex + 1);

            // get server name
            string serverName = request.ServiceName;
            // ServiceName is preferred; only when it is empty is the name derived from
            // UserHostName by CyneTraStrings.GetHost.
            if (string.IsNullOrEmpty(serverName) && string.IsNullOrEmpty(request.UserHostName) == false)
            {
                serverName = CyneTraStrings.GetHost(request.UserHostName);
            }

            // define PHP system variables in the execution environment
            // explanation - https://www.oreilly.com/library/view/cgi-programming-on/1565924193/appf_04.html
            psi.EnvironmentVariables.Clear();

            // The child starts from an empty environment, so PHP sees only the variables added
            // below plus any from the hook. StringDictionary.Add throws on a repeated name, so
            // each key may be added once.
            psi.EnvironmentVariables.Add("QUERY_STRING", queryString);
            psi.EnvironmentVariables.Add("SERVER_NAME", serverName);
            psi.EnvironmentVariables.Add("HTTP_USER_AGENT", request.UserAgent);
            psi.EnvironmentVariables.Add("REQUEST_METHOD", request.HttpMethod);
            psi.EnvironmentVariables.Add("REQUEST_URI", request.RawUrl);
            psi.EnvironmentVariables.Add("GATEWAY_INTERFACE", "CGI/1.1");
            psi.EnvironmentVariables.Add("SERVER_PROTOCOL", "HTTP/1.1");
            // PHP's CGI binary checks REDIRECT_STATUS before it will run a script given through
            // SCRIPT_FILENAME.
            psi.EnvironmentVariables.Add("REDIRECT_STATUS", "200");
            psi.EnvironmentVariables.Add("DOCUMENT_ROOT", WWWRoot);
            psi.EnvironmentVariables.Add("SCRIPT_NAME", request.Url.LocalPath);
            psi.EnvironmentVariables.Add("SCRIPT_FILENAME", filePath);
            // Matches the byte count later written to stdin; it is zero for methods other than
            // POST and PUT.
            psi.EnvironmentVariables.Add("CONTENT_LENGTH", requestBody.Length.ToString());
            psi.EnvironmentVariables.Add("CONTENT_TYPE", request.ContentType != null ? request.ContentType : "");
            psi.EnvironmentVariables.Add("USER_AGENT", request.UserAgent);
            psi.EnvironmentVariables.Add("SERVER_ADDR", request.LocalEndPoint.Address.ToString());
            psi.EnvironmentVariables.Add("REMOTE_ADDR", request.RemoteEndPoint.Address.ToString());
            psi.EnvironmentVariables.Add("REMOTE_PORT", request.RemoteEndPoint.Port.ToString());
            psi.EnvironmentVariables.Add("REQUEST_SCHEME", getRequestScheme(context));
            psi.EnvironmentVariables.Add("SERVER_PORT", request.LocalEndPoint.Port.ToString());
            psi.EnvironmentVariables.Add("HTTP_HOST", getHostNameFromRequest(context));
            psi.EnvironmentVariables.Add("REFERER", request.UrlReferrer != null ? request.UrlReferrer.ToString() : "");
            psi.EnvironmentVariables.Add("HTTP_REFERER", request.UrlReferrer != null ? request.UrlReferrer.ToString() : "");
            psi.EnvironmentVariables.Add("TMPDIR", tempFolder);
            psi.EnvironmentVariables.Add("TEMP", tempFolder);
            // SystemRoot is set by hand because the cleared environment no longer carries it.
            psi.EnvironmentVariables.Add("SystemRoot", "C:\\Windows");
            psi.EnvironmentVariables.Add("SERVEDBY", "Ozeki10");
            psi.EnvironmentVariables.Add("SERVEDAS", "RELEASE");
            // Optional request headers are copied only when present, under the HTTP_ names that
            // PHP exposes in $_SERVER.
            if (request.Headers["Cookie"] != null)
            {
                psi.EnvironmentVariables.Add("HTTP_COOKIE", request.Headers["Cookie"]);
            }
            if (request.Headers["Accept"] != null)
            {
                psi.EnvironmentVariables.Add("HTTP_ACCEPT", request.Headers["Accept"]);
            }
            if (request.Headers["Accept-Charset"] != null)
            {
                psi.EnvironmentVariables.Add("HTTP_ACCEPT_CHARSET", request.Headers["Accept-Charset"]);
            }
            if (request.Headers["Accept-Encoding"] != null)
            {
                psi.EnvironmentVariables.Add("HTTP_ACCEPT_ENCODING", request.Headers["Accept-Encoding"]);
            }
            if (request.Headers["Accept-Language"] != null)
            {
                psi.EnvironmentVariables.Add("HTTP_ACCEPT_LANGUAGE", request.Headers["Accept-Language"]);
            }

            // Called last so the hook sees the full variable set.
            if (this.ModifyPHPRequest != null)
            {
                ModifyPHPRequest(context, psi);
            }
        }

        /// <summary>
        /// Only POST and PUT bodies are read, matched case-sensitively; any other method gives an
        /// empty array, never null.
        /// </summary>
        private void getRequestBody(IOzHttpListenerContext context, out byte[] requestBody)
        {
            string method = context.Request.HttpMethod;

            requestBody = new byte[0];
            if (method.Equals("POST") == true || method.Equals("PUT") == true)
            {
                using (MemoryStream mem = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(mem);
                    requestBody = mem.ToArray();
                }
            }
        }

        private void writeToStdIn(Process process, byte[] requestBody)
        {
            // Nothing is written for an empty body. Otherwise the raw bytes go through the base
            // stream, are flushed, and stdin is closed so PHP sees the end of its input.
            if (requestBody.Length == 0)
            {
                return;
            }

            process.StandardInput.BaseStream.Write(requestBody, 0, requestBody.Length);
            process.StandardInput.BaseStream.Flush();
            process.StandardInput.Close();
        }

        /// <summary>
        /// Copies the output stream to its end, so it returns only after PHP closes stdout.
        /// </summary>
        private void readFromStdOut(Process process, out byte[] outputBytes)
        {
            outputBytes = new byte[0];
            using (MemoryStream mem = new MemoryStream())
            {
                process.StandardOutput.BaseStream.CopyTo(mem);
                outputBytes = mem.ToArray();
            }

        }

        /// <summary>
        /// Splits PHP's CGI output at the first blank line: the text before it is the header block,
        /// applied by AddHeadersToResponse, and the bytes after it are the body. Example: in output
        /// Content-type: text/html\r\n\r\n&lt;p&gt;, the blank line starts at 23. The header is the
        /// first 23 characters, and writing starts at byte 27. Without a blank line, the whole
        /// output is sent as the body with the text/html defaults.
        /// </summary>
        private void returnHttpResponse(IOzHttpListenerContext context, byte[] outputBytes, out string header, out string body)
        {
            header = "";
            // The decoded string is used only to find the split and for logging; the body is
            // written from the raw bytes so binary output passes through.
            body = Encoding.UTF8.GetString(outputBytes);

            IOzHttpListenerResponse response = context.Response;
            // Defaults that a Content-type line from PHP overrides.
            response.ContentType = "text/html";
            response.ContentEncoding = Encoding.UTF8;

            // determine where the two newlines occur
            int headerEndIndex = body.IndexOf("\r\n\r\n");
            int bodyStartIndex = 0;
            if (headerEndIndex != -1)
            {
                // set header and body
                header = body.Substring(0, headerEndIndex);
                body = body.Substring(headerEndIndex + 4);
                bodyStartIndex = headerEndIndex + 4;

                AddHeadersToResponse(header, response);
            }

            // PHP cgi returns an HTTP response that has to be output to the standard output - parse the response
            context.Response.OutputStream.Write(outputBytes, bodyStartIndex, outputBytes.Length - bodyStartIndex);
            context.Response.Close();
        }

        /// <summary>
        /// Logs the text after PHP's header block, or the whole output when there is none, only
        /// when OzFeatureMyOzeki.LogHttpRequests is on.
        /// </summary>
        private void logResponse(string output)
        {
            if (OzFeatureMyOzeki.LogHttpRequests == false)
            {
                return;
            }
            OzLogger.Log(OzFeatureMyOzeki.Instance.LogSource, LogLevel.Debug, "<---", output, true, false);
        }

        /// <summary>
        /// Logs the URL and every CGI variable, with HTTP_COOKIE shown as *** so cookie values stay
        /// out of the log.
        /// </summary>
        private void logRequest(IOzHttpListenerRequest request, ProcessStartInfo psi)
        {
            if (OzFeatureMyOzeki.LogHttpRequests == false)
            {
                return;
            }
            StringBuilder bld = new StringBuilder();
            bld.AppendLine("Http request: " + request.RawUrl);
            foreach (System.Collections.DictionaryEntry entry in psi.EnvironmentVariables)
            {
                string key = entry.Key?.ToString();
                string value = string.Equals(key, "HTTP_COOKIE", StringComparison.OrdinalIgnoreCase) ? "***" : entry.Value?.ToString();
                bld.AppendLine(key + "=" + value);
            }
            OzLogger.Log(OzFeatureMyOzeki.Instance.LogSource, LogLevel.Debug, "--->", bld.ToString(), true, false);
        }





        /// <summary>
        /// Copies PHP's CGI header lines onto the response: a Status line sets the code,
        /// Content-Type and Content-Length set their properties, X-Powered-By is dropped, and the
        /// rest are added as-is.
        /// </summary>
        private void AddHeadersToResponse(string header, IOzHttpListenerResponse response)
        {
            // split header into header lines
            string[] headerLines = header.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            // configure response header properties based on header response from PHP
            foreach (string headerLine in headerLines)
            {
                if (headerLine.StartsWith("Status:"))
                {
                    // Status: 200 is skipped so the response keeps its default. Status: 404 Not
                    // Found splits into at most three parts, giving code 404 and description Not
                    // Found. A line such as Status: 404, with no description, has only two parts
                    // and is ignored.
                    if (headerLine.StartsWith("Status: 200") == false)
                    {
                        // split status into separate parts
                        string[] statusParts = headerLine.Split(new char[] { ' ' }, 3);
                        if (statusParts.Length >= 3)
                        {
                            // set status code and status description
                            int statusCode;
                            if (int.TryParse(statusParts[1], out statusCode))
                            {
                                response.StatusCode = statusCode;
                                response.StatusDescription = statusParts[2];
                            }
                        }
                    }

                }
                else if (headerLine.StartsWith("X-Powered-By:"))
                {
                   continue;
                }
                else
                {
                    // parse header
                    int colonIndex = headerLine.IndexOf(": ");
                    // Only lines with a colon followed by a space are copied; X-A:1 without the
                    // space is ignored.
                    if (colonIndex != -1)
                    {
                        // get header name and value and add it to response header
                        string headerName = headerLine.Substring(0, colonIndex);
                        string headerValue = headerLine.Substring(colonIndex + 2);
                        // Header names are compared case-insensitively; Content-Type sets the
                        // property instead of adding a raw header.
                        if (headerName.ToLower() == "content-type")
                        {
                            response.ContentType = headerValue;
                        }
                        else if (headerName.ToLower() == "content-transfer-encoding" && headerValue.ToLower() == "binary")
                        {
                            // For binary output the content encoding is cleared and the header is
                            // still passed on.
                            response.ContentEncoding = null;
                            response.AddHeader(headerName, headerValue);
                        }
                        else
                        {
                            // add content length to HttpListenerResponse
                            if (headerName.ToLower() == "content-length")
                            {
                                // A non-numeric length throws here, and ResponseFromPHP catches
                                // it.
                                int contentLength = int.Parse(headerValue);
                                response.ContentLength64 = contentLength;
                            }
                            response.AddHeader(headerName, headerValue);
                        }
                    }
                }
            }

            // These CORS headers are added to every PHP response, after PHP's own headers.
            response.AddHeader("Access-Control-Allow-Origin", "*");
            response.AddHeader("Access-Control-Allow-Credentials", "true");
            response.AddHeader("Access-Control-Max-Age", "86400");

        }

        /// <summary>
        /// Prefers the first X-Forwarded-Host value, then the first Host value, and falls back to
        /// the local IP address; the result becomes HTTP_HOST.
        /// </summary>
        private string getHostNameFromRequest(IOzHttpListenerContext context)
        {
            IOzHttpListenerRequest request = context.Request;
            if (request.Headers["X-Forwarded-Host"] != null)
            {
                return request.Headers.GetValues("X-Forwarded-Host")[0].ToString();
            }
            if (request.Headers["Host"] != null)
            {
                return request.Headers.GetValues("Host")[0].ToString();
            }
            return request.LocalEndPoint.Address.ToString();
        }

        private string getRequestScheme(IOzHttpListenerContext context)
        {
            IOzHttpListenerRequest request = context.Request;
            if (request.Headers["X-Forwarded-Host"] != null &&
                request.Headers["Referer"] != null)
            {
                string forwardedHost = request.Headers.GetValues("X-Forwarded-Host")[0].ToString();
                string referer = request.Headers.GetValues("Referer")[0].ToString();
                if (referer.Contains(forwardedHost))
                {
                    int protocolLength = referer.IndexOf(forwardedHost);
                    return referer.Substring(0, protocolLength - 3);
                }
            }
            return request.Url.Scheme;
        }

 

        /// <summary>
        /// Sets status 404 and sends an empty body through OzHttpRequestQueue.WriteEmptyResponse.
        /// </summary>
        public static void Response_404(IOzHttpListenerContext context)
        {
            context.Response.StatusCode = 404;
            OzHttpRequestQueue.WriteEmptyResponse(context);
        }

        /// <summary>
        /// Turns the URL into a path relative to WWWRoot: it removes the leading slash, turns
        /// slashes into the platform separator, URL-decodes the text and cuts off the query.
        /// /app/my%20page.php?x=1 becomes app\my page.php on Windows.
        /// </summary>
        private static string GetFilePath(IOzHttpListenerContext context)
        {
            // recreate local url
            string url = context.Request.Url.PathAndQuery;
            url = url.Substring(1);
            url = url.Replace('/', Path.DirectorySeparatorChar);

            url = OzHttpUtility.UrlDecode(url, Encoding.UTF8);

            // remove any query characters
            int index = url.IndexOf('?');
            if (index > -1)
            {
                url = url.Substring(0, index);
            }
            return url;
        }



        public static void SetNoCache(IOzHttpListenerContext context)
        {
            DateTime dateTime = OzDateTime.UtcNow;
            dateTime = dateTime.AddDays(1);
            string expirationDate = dateTime.ToString("R"); //"Tue, 12 Jul 2011, 00:00:00 GMT";
            context.Response.AddHeader("Expires", "0");
            context.Response.AddHeader("Cache-Control", "no-cache, no-store, must-revalidate");
            context.Response.AddHeader("Pragma", "no-cache");

        }

        /// <summary>
        /// URL-decodes the path and rewrites it in dotted form: both a/b and /a/b become .a.b, and
        /// a null decode result returns null.
        /// </summary>
        private static string ParseUrl(string url)
        {
            url = OzHttpUtility.UrlDecode(url);
            if (url == null)
            {
                return null;
            }
            // convert to OGNLPath
            url = url.Replace("/", ".");
            if (url.StartsWith(".") == false)
            {
                url = "." + url;
            }
            return url;
        }
    }
}
