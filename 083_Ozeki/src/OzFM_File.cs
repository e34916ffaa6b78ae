/*
 * Represents a single file in the file-manager tree. It derives a type label from the extension
 * and takes its icon from a pluggable static provider, using a default when the provider has none.
 * Run is a no-op unless a subclass overrides it. The static FormatFileURL builds a URL that embeds
 * the file path as base64. OzFM_RecentFile differs only in the item type it reports.
 */
using System;
using System.IO;
using System.Linq.Expressions;

namespace Ozeki
{
    [OzA_NiceTypeName("File Manager file")]
    public class OzFM_File : OzFM
    {
        public override OzFM_ItemType Type
        {
            get { return OzFM_ItemType.File; }
        }

        public override string FileType
        {
            get
            {
                // For example, "C:\notes.txt" gives "TXT file". A file without an extension falls
                // back to the base label.
                if (string.IsNullOrEmpty(Extension))
                {
                    return base.FileType;
                }
                return Extension.ToUpperInvariant().TrimStart('.') + " file";
            }
        }

        public override string GetIconPath()
        {
            string iconSrc = null;
            if (FileIconProvider != null)
            {
                // A null or empty result from the provider falls through to the default icon.
                iconSrc = FileIconProvider(this);
                if (!string.IsNullOrEmpty(iconSrc))
                {
                    return iconSrc;
                }
            }
            return "file_icon.svg";
        }

        public virtual bool Runnable()
        {
            return false;
        }

        public virtual void Run()
        {
            // not implemented by default!
        }

        public string Extension
        {
            get
            {
                try
                {
                    // If GetExtension throws, for example on an invalid path, the empty string is
                    // returned, so FileType then uses the base label.
                    return Path.GetExtension(AbsolutePath);
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        public static string FormatFileURL(string url, string path)
        {
            // The path is base64-encoded and inserted with a "File__" prefix wherever "{File}"
            // occurs in the URL. A URL without that placeholder comes back unchanged.
            string base64 = CyneTraStrings.EncodeToBase64String(path);
            url = url.Replace("{File}", "File__" + base64);
            return url;
        }

        /// <summary>
        /// This is one static delegate shared by all file nodes, and it is null until something
        /// assigns it.
        /// </summary>
        public static OzFileIconProvider FileIconProvider;

        public OzFM_File(OzFM parentDir) :
            base(parentDir) { }
    }

    /// <summary>
    /// InitFMFile creates this type when called with isRecent set to true.
    /// </summary>
    public class OzFM_RecentFile : OzFM_File
    {
        public override OzFM_ItemType Type
        {
            get { return OzFM_ItemType.RecentFile; }
        }

        public OzFM_RecentFile(OzFM parentDir) :
            base(parentDir) { }
    }
}
