using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;

namespace Ozeki
{
    /// <summary>
    /// Serves the files of the web root (the web server configuration's WWWRoot), then the
    /// program's own resources (the web GUI's scripts and style sheets); paths that would leave
    /// the root are refused. Files the GUI links for download (by their path in the data folder,
    /// e.g. "/Exported/book.csv") are registered here and sent to logged-in users only.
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
            return ResponseFromRegisteredContent(context, path) || ResponseFromWWWRoot(context, root, path) || ResponseFromResource(context, path);
        }

        private static readonly ConcurrentDictionary<string, KeyValuePair<string, object>> _contents = new ConcurrentDictionary<string, KeyValuePair<string, object>>();

        /// <summary>
        /// Serves the file under the url (its site path, escaped or not) to logged-in users, until
        /// its owner unregisters it or another file is registered under the url.
        /// </summary>
        public static void RegisterContent(string url, string filePath, object owner)
        {
            if (!string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(filePath))
                _contents[Uri.UnescapeDataString(url)] = new KeyValuePair<string, object>(filePath, owner);
        }

        public static void UnregisterAllContent(object owner)
        {
            foreach (var content in _contents)
                if (content.Value.Value == owner)
                    _contents.TryRemove(content);
        }

        private static bool ResponseFromRegisteredContent(IOzHttpListenerContext context, string path)
        {
            if (!_contents.TryGetValue(path, out var content))
                return false;
            if (!OzHttpSessionManager.Instance.FindSession(context, out _, out OzHttpSession session) || !session.IsLoggedIn)
            {
                OzHttpResponseGenerator.sendText(context, 403, "text/plain", "Not logged in");
                return true;
            }
            return ResponseFromFileResource(context, content.Key);
        }

        /// <summary>
        /// Sends the resource the path names and returns true, or returns false when there is none.
        /// Pages name their files relative to their own path ("LoginForm/3/LoginForm.css" from
        /// "/Control Panel/"), so leading folders are dropped one by one until a resource name ends
        /// with the rest, slashes read as dots. A resource of the program comes before a file of
        /// the resource cache (where the joined files are kept), which is written once and kept
        /// over updates.
        /// </summary>
        public static bool ResponseFromResource(IOzHttpListenerContext context, string requestPath)
        {
            if (!Path.HasExtension(requestPath))
                return false;
            string[] parts = requestPath.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            var manager = OzEmbeddedResourceManager.Instance;
            for (int i = 0; i < parts.Length; i++)
            {
                string name = string.Join(".", parts, i, parts.Length - i);
                if (manager.TryGetResource(name, out OzEmbeddedResource resource, false) || manager.TryGetResource(name, out resource, true))
                {
                    using (resource)
                        return ResponseFromBytes(context, resource.Name, resource.Decompress());
                }
            }
            return false;
        }

        /// <summary>
        /// Sends the bytes as the file of the given name, its type taken from the name.
        /// </summary>
        public static bool ResponseFromBytes(IOzHttpListenerContext context, string fileName, byte[] data)
        {
            if (data == null)
                return false;
            var response = context.Response;
            response.StatusCode = 200;
            response.ContentType = OzHTTPContentType.GetMimeType(OzEmbeddedResource.GetExtension(fileName));
            response.ContentLength64 = data.Length;
            if (!string.Equals(context.Request.HttpMethod, "HEAD", StringComparison.OrdinalIgnoreCase))
                response.OutputStream.Write(data, 0, data.Length);
            response.Close();
            return true;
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
