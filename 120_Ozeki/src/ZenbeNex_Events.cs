/*
 * Event argument types for uploads. Both derive from OzAjaxUpdateArgs and so carry the HTTP
 * request when one is given. FileUploadEventArgs describes a finished upload: the stored path, its
 * path relative to ZenbeNex.DataDir, the names and an encryption flag. FileUploadStartedEventArgs
 * carries only the file name when an upload begins.
 */
using Ozeki.Base;
using Ozeki.Html;
using System;

namespace Ozeki
{
    /// <summary>
    /// Data for a finished upload; RelativePath is worked out from Path relative to
    /// ZenbeNex.DataDir.
    /// </summary>
    public class FileUploadEventArgs : OzAjaxUpdateArgs
    {
        public readonly string RelativePath;
        public readonly string Path;
        public readonly string Name;
        public readonly string NameOriginal;
        public readonly bool IsContentEncrypted;

        public FileUploadEventArgs(string path, string name, string nameOriginal, bool isContentEncrypted, OzHttpRequestParams request)
            : base(request)
        {
            Path = path;
            // Worked out once, in the constructor, from the stored path.
            RelativePath = getRelativePath(Path);
            Name = name;
            NameOriginal = nameOriginal;
            IsContentEncrypted = isContentEncrypted;
        }

        public FileUploadEventArgs(string path, string name, OzHttpRequestParams request) : base(request)
        {
            Path = path;
            RelativePath = getRelativePath(Path);
            Name = name;
            // Without a separate original name, both names are the same and the content counts as
            // not encrypted.
            NameOriginal = name;
            IsContentEncrypted = false;
        }

        /// <summary>
        /// Uses the base constructor that takes no request.
        /// </summary>
        public FileUploadEventArgs(string path, string name)
        {
            Path = path;
            RelativePath = getRelativePath(Path);
            Name = name;
            NameOriginal = name;
            IsContentEncrypted = false;
        }

        private string getRelativePath(string absolutePath)
        {
            // new Uri(string) needs an absolute path; a relative one throws UriFormatException and
            // the arguments are never created.
            Uri uri1Uri = new Uri(absolutePath);
            Uri uri2Uri = new Uri(ZenbeNex.DataDir.ToString());

            return uri2Uri.MakeRelativeUri(uri1Uri).ToString();
        }
    }

    public class FileUploadStartedEventArgs : OzAjaxUpdateArgs
    {
        public string FileName { get; private set; }
        public FileUploadStartedEventArgs(OzHttpRequestParams request, string filename)
            : base(request)
        {
            FileName = filename;
        }
    }
}
