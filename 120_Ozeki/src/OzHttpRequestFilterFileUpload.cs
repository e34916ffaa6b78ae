/*
 * Serves the upload endpoint. ProcessHttpRequest accepts only POSTs under the upload prefix whose
 * last path segment names a registered, live component. It then requires a session, extracts the
 * file from the body and checks its name. Next it writes the file to a fresh temporary folder and
 * checks its content, before handing it to the component's Upload. Components enter and leave the
 * shared map through Register and UnRegister, and the single instance inserts itself into the web
 * server's filters when first created. The component's reply, plus any scripts queued in the
 * session, goes back as JSON. Each rejection sends a plain-text status and returns true, so no
 * other filter sees the request.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Takes the files browsers upload for upload components: a POST whose last path segment is
    /// the ID of a registered component, its body a multipart form with the file. The file is
    /// checked against the upload validation settings, stored in a temporary folder and handed
    /// to the component.
    /// </summary>
    public class OzHttpRequestFilterFileUpload : OzHttpRequestFilter
    {
        /// <summary>
        /// Lazy creation means the filter is inserted into the web server only the first time
        /// Instance is read.
        /// </summary>
        private static readonly Lazy<OzHttpRequestFilterFileUpload> _instance = new Lazy<OzHttpRequestFilterFileUpload>(() => new OzHttpRequestFilterFileUpload());

        public static OzHttpRequestFilterFileUpload Instance => _instance.Value;

        /// <summary>
        /// Keyed by component ID; a concurrent map, so registration and request lookups need no
        /// lock.
        /// </summary>
        private readonly ConcurrentDictionary<string, OzGPC_FileUploadBase> _components = new ConcurrentDictionary<string, OzGPC_FileUploadBase>();

        protected OzHttpRequestFilterFileUpload()
        {
            OzWebserverGui.Instance.InsertFilter(this);
        }

        public override string Name => "File upload";

        public void Register(OzGPC_FileUploadBase gpc)
        {
            // A second component with the same ID replaces the first.
            if (gpc?.ID != null)
                _components[gpc.ID] = gpc;
        }

        public void UnRegister(OzGPC_FileUploadBase gpc)
        {
            // Removes the entry only if it still points at this component, so unregistering a
            // replaced component leaves its successor in place.
            if (gpc?.ID != null && _components.TryGetValue(gpc.ID, out var registered) && registered == gpc)
                _components.TryRemove(gpc.ID, out _);
        }

        /// <summary>
        /// The path the upload components of this filter post to (their own GetUploadPrefix).
        /// </summary>
        protected virtual string GetUploadPrefix()
        {
            return "/upload/";
        }

        /// <summary>
        /// The file the upload is stored in: a new folder under the data folder's Temp/Upload.
        /// </summary>
        protected virtual FileStream CreateFileStream(string fileName, OzGPC_FileUploadBase fileUpload)
        {
            // A new GUID folder per upload keeps two uploads with the same name apart.
            // Path.GetFileName below strips any directory part the client sent.
            string dir = Path.Combine(ZenbeNex.DataDir, "Temp", "Upload", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return new FileStream(Path.Combine(dir, Path.GetFileName(fileName)), FileMode.Create);
        }

        /// <summary>
        /// The path itself when no such file exists, else the first free "name (n).ext" beside it.
        /// </summary>
        public static string UniqueFileNameFirstPossible(string path)
        {
            if (!File.Exists(path))
                return path;
            string dir = Path.GetDirectoryName(path);
            string name = Path.GetFileNameWithoutExtension(path);
            string ext = Path.GetExtension(path);
            // Counting starts at 2, so "a.txt" becomes "a (2).txt", then "a (3).txt", and so on.
            for (int i = 2; ; i++)
            {
                string candidate = Path.Combine(dir, name + " (" + i + ")" + ext);
                if (!File.Exists(candidate))
                    return candidate;
            }
        }

        public override bool ProcessHttpRequest(IOzHttpListenerContext context)
        {
            if (!string.Equals(context.Request.HttpMethod, "POST", StringComparison.OrdinalIgnoreCase))
                return false;
            string path = context.Request.Url?.AbsolutePath ?? "";
            if (!path.StartsWith(GetUploadPrefix(), StringComparison.OrdinalIgnoreCase))
                return false;
            // The ID is the last segment after trailing slashes are trimmed, then unescaped; e.g.
            // "/upload/box%201/" gives "box 1".
            string id = Uri.UnescapeDataString(path.TrimEnd('/').Substring(path.TrimEnd('/').LastIndexOf('/') + 1));
            // Returning false lets other filters take the request when no live component has this
            // ID.
            if (!_components.TryGetValue(id, out var gpc) || gpc.IsDisposed)
                return false;

            if (!OzHttpSessionManager.Instance.FindSession(context, out _, out OzHttpSession session))
            {
                OzHttpResponseGenerator.sendText(context, 403, "text/plain", "No session");
                return true;
            }

            if (!readFile(context.Request, out string fileName, out byte[] content))
            {
                OzHttpResponseGenerator.sendText(context, 400, "text/plain", "No file in the request");
                return true;
            }

            var conf = OzConfigManager.Instance.Select<OzConf_FileUploadValidation>(OzConf_FileUploadValidation.ConfigId, out _);
            // The name is checked before anything is written. The content is checked only once the
            // file is on disk, because IsAllowedFileContent takes a path.
            if (!gpc.IsAllowedFileName(fileName, false, conf, out string error))
            {
                OzHttpResponseGenerator.sendText(context, 400, "text/plain", error);
                return true;
            }

            string filePath;
            using (FileStream stream = CreateFileStream(fileName, gpc))
            {
                stream.Write(content, 0, content.Length);
                filePath = stream.Name;
            }

            if (!gpc.IsAllowedFileContent(filePath, false, conf, out error))
            {
                // A file whose content is rejected is deleted before the 400 answer.
                ZenbeNex.DeleteFile(filePath);
                OzHttpResponseGenerator.sendText(context, 400, "text/plain", error);
                return true;
            }

            var parameters = OzHttpResponseGenerator.ReadParameters(context.Request);
            var resp = new OzHttpResp();
            var r = new OzHttpRequestParams(context, gpc, session, parameters, resp, gpc.ID);
            gpc.Upload(filePath, fileName, false, r);
            // Scripts the component queued in the session during Upload are moved into this
            // response.
            foreach (var script in session.TakeExecutes())
                resp.ExecuteInCurrentResponse(script);
            OzHttpResponseGenerator.sendText(context, 200, "application/json; charset=utf-8", resp.ToJson());
            return true;
        }

        /// <summary>
        /// Writes the file a request uploads (as readFile finds it) to the path; throws when the
        /// request holds no file.
        /// </summary>
        public static void SaveFile(string path, IOzHttpListenerRequest request)
        {
            if (!readFile(request, out _, out byte[] content))
                throw new InvalidDataException("No file in the request");
            File.WriteAllBytes(path, content);
        }

        /// <summary>
        /// The first file of a multipart form body, or the whole body named by the X-File-Name
        /// header.
        /// </summary>
        private static bool readFile(IOzHttpListenerRequest request, out string fileName, out byte[] content)
        {
            fileName = null;
            content = null;
            byte[] body;
            using (var ms = new MemoryStream())
            {
                // The whole body is read into memory before any parsing.
                request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }

            string contentType = request.ContentType ?? "";
            int b = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            // Without a boundary, the body is taken as the raw file, named by the X-File-Name
            // header; without that name there is no file.
            if (b < 0)
            {
                fileName = request.Headers?["X-File-Name"];
                content = body;
                return !string.IsNullOrEmpty(fileName);
            }

            // The part delimiter is "--" plus the boundary value, with quotes and spaces trimmed;
            // 9 is the length of "boundary=".
            byte[] boundary = Encoding.ASCII.GetBytes("--" + contentType.Substring(b + 9).Trim('"', ' '));
            int pos = indexOf(body, boundary, 0);
            while (pos >= 0)
            {
                // The +2 skips the CRLF after the delimiter, so the part headers start on the next
                // line.
                int headerStart = pos + boundary.Length + 2;
                int headerEnd = indexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headerStart);
                if (headerEnd < 0)
                    return false;
                string headers = Encoding.UTF8.GetString(body, headerStart, headerEnd - headerStart);
                int next = indexOf(body, boundary, headerEnd);
                if (next < 0)
                    return false;
                // Parts without a filename, such as ordinary form fields, are skipped; the first
                // part that names a file is returned.
                int f = headers.IndexOf("filename=\"", StringComparison.OrdinalIgnoreCase);
                if (f >= 0)
                {
                    // 10 is the length of filename=" including the opening quote, so start points
                    // at the name's first character.
                    int start = f + 10;
                    fileName = headers.Substring(start, headers.IndexOf('"', start) - start);
                    int dataStart = headerEnd + 4;
                    // The data ends two bytes before the next delimiter, which drops the CRLF in
                    // front of it. Example: headers ending at 100 and the next delimiter at 160
                    // give data from 104 to 157, which is 54 bytes.
                    int dataLength = next - 2 - dataStart;
                    content = new byte[Math.Max(0, dataLength)];
                    Buffer.BlockCopy(body, dataStart, content, 0, content.Length);
                    return !string.IsNullOrEmpty(fileName);
                }
                pos = next;
            }
            return false;
        }

        private static int indexOf(byte[] data, byte[] pattern, int start)
        {
            // A plain byte-by-byte search. The loop bound stops before a match could run past the
            // end, and -1 means not found.
            for (int i = start; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }
    }
}
