/*
 * Maps file extensions to MIME types through one case-insensitive table, and maps MIME types back
 * to extensions. Every extension lookup first goes through normalize, so "png", " .PNG " and
 * ".png" all hit the same key. Unknown extensions read as application/octet-stream, and unknown
 * types read as null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// MIME types of file extensions, for serving and checking files.
    /// </summary>
    public static class OzHTTPContentType
    {
        /// <summary>
        /// The OrdinalIgnoreCase comparer makes ".JPG" and ".jpg" the same key. Several extensions
        /// share one type, such as .htm and .html, or .pem and .key.
        /// </summary>
        private static readonly Dictionary<string, string> mimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".html", "text/html" }, { ".htm", "text/html" }, { ".css", "text/css" },
            { ".js", "application/javascript" }, { ".json", "application/json" }, { ".xml", "application/xml" },
            { ".txt", "text/plain" }, { ".csv", "text/csv" }, { ".log", "text/plain" },
            { ".png", "image/png" }, { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" }, { ".gif", "image/gif" },
            { ".svg", "image/svg+xml" }, { ".ico", "image/x-icon" }, { ".bmp", "image/bmp" }, { ".webp", "image/webp" },
            { ".woff", "font/woff" }, { ".woff2", "font/woff2" }, { ".ttf", "font/ttf" },
            { ".mp3", "audio/mpeg" }, { ".wav", "audio/wav" }, { ".ogg", "audio/ogg" },
            { ".mp4", "video/mp4" }, { ".webm", "video/webm" },
            { ".pdf", "application/pdf" }, { ".zip", "application/zip" },
            { ".doc", "application/msword" }, { ".docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { ".xls", "application/vnd.ms-excel" }, { ".xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { ".pfx", "application/x-pkcs12" }, { ".p12", "application/x-pkcs12" }, { ".cer", "application/pkix-cert" },
            { ".crt", "application/x-x509-ca-cert" }, { ".pem", "application/x-pem-file" },
            { ".key", "application/x-pem-file" },
        };

        /// <summary>
        /// Null, empty or blank input becomes the empty string, which is no key of the table, so it
        /// reads as unknown. Other input is trimmed and given a leading dot, e.g. " css" becomes
        /// ".css".
        /// </summary>
        private static string normalize(string extension)
        {
            if (string.IsNullOrWhiteSpace(extension))
                return "";
            extension = extension.Trim();
            return extension.StartsWith(".") ? extension : "." + extension;
        }

        public static bool IsKnownMediaType(string extension)
        {
            return mimeTypes.ContainsKey(normalize(extension));
        }

        /// <summary>
        /// The MIME type of the extension (with or without the dot); unknown ones are binary.
        /// </summary>
        public static string GetMimeType(string extension)
        {
            // Example: "PDF" normalizes to ".PDF", which matches ".pdf" case-insensitively and
            // gives application/pdf. Anything not found falls back to the generic binary type.
            return mimeTypes.TryGetValue(normalize(extension), out string mime) ? mime : "application/octet-stream";
        }

        /// <summary>
        /// The extension (with the dot) of a MIME type, or null when unknown.
        /// </summary>
        public static string GetExtension(string contentType)
        {
            if (string.IsNullOrWhiteSpace(contentType))
                return null;
            // Parameters after the first semicolon are dropped, so "text/html; charset=utf-8" is
            // matched as "text/html".
            string mime = contentType.Split(';')[0].Trim();
            // A linear search over the values, compared case-insensitively. With no match,
            // FirstOrDefault yields a default pair whose Key is null. A type shared by several
            // extensions returns whichever of them the enumeration meets first.
            return mimeTypes.FirstOrDefault(x => string.Equals(x.Value, mime, StringComparison.OrdinalIgnoreCase)).Key;
        }
    }
}
