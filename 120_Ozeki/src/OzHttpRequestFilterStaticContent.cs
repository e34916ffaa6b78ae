using System;
using System.IO;

namespace Ozeki
{
    /// <summary>
    /// Serves the files of the web root (the web server configuration's WWWRoot); paths that
    /// would leave the root are refused.
    /// </summary>
    public class OzHttpRequestFilterStaticContent : OzHttpRequestFilter
    {
        private static readonly Lazy<OzHttpRequestFilterStaticContent> _instance = new Lazy<OzHttpRequestFilterStaticContent>(() => new OzHttpRequestFilterStaticContent());

        public static OzHttpRequestFilterStaticContent Instance => _instance.Value;

        private OzHttpRequestFilterStaticContent() { }

        public override string Name => "Static content";

        public override bool ProcessHttpRequest(IOzHttpListenerContext context)
        {
            string root = OzFeatureWebserver.Config?.WWWRoot ?? OzFeatureWebserver.WWWRoot;
            string path = Uri.UnescapeDataString(context.Request.Url?.AbsolutePath ?? "/");
            return ResponseFromWWWRoot(context, root, path);
        }

        /// <summary>
        /// Sends the file at the path under the root and returns true, or returns false when no
        /// such file exists.
        /// </summary>
        public static bool ResponseFromWWWRoot(IOzHttpListenerContext context, string wwwRoot, string requestPath)
        {
            if (string.IsNullOrEmpty(wwwRoot) || string.IsNullOrEmpty(requestPath))
                return false;
            string rootFull = Path.GetFullPath(wwwRoot);
            string file = Path.GetFullPath(Path.Combine(rootFull, requestPath.TrimStart('/', '\\')));
            if (!file.StartsWith(rootFull, StringComparison.Ordinal))
            {
                Response_404(context);
                return true;
            }
            if (Directory.Exists(file))
                file = Path.Combine(file, "index.html");
            return ResponseFromFileResource(context, file);
        }

        /// <summary>
        /// Sends the file (a full path, typed by its extension) and returns true, or returns false
        /// when it does not exist.
        /// </summary>
        public static bool ResponseFromFileResource(IOzHttpListenerContext context, string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                return false;
            using (var stream = File.OpenRead(filePath))
            {
                send(context, Path.GetExtension(filePath), stream);
            }
            return true;
        }

        /// <summary>
        /// Sends the data as the content of a file of that name (typed by its extension).
        /// </summary>
        public static bool ResponseFromBytes(IOzHttpListenerContext context, string fileName, byte[] data)
        {
            using (var stream = new MemoryStream(data ?? new byte[0]))
            {
                send(context, Path.GetExtension(fileName ?? string.Empty), stream);
            }
            return true;
        }

        private static void send(IOzHttpListenerContext context, string extension, Stream content)
        {
            var response = context.Response;
            response.StatusCode = 200;
            response.ContentType = OzHTTPContentType.GetMimeType(extension);
            response.ContentLength64 = content.Length;
            if (!string.Equals(context.Request.HttpMethod, "HEAD", StringComparison.OrdinalIgnoreCase))
                content.CopyTo(response.OutputStream);
            response.Close();
        }

        public static void Response_404(IOzHttpListenerContext context)
        {
            OzHttpResponseGenerator.sendText(context, 404, "text/plain", "Not found");
        }
    }
}
