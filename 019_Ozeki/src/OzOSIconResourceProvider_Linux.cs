/*
 * Finds an icon for a file on Linux by asking the file command for its MIME type and looking that
 * type up in the default GTK icon theme. The icon name is the MIME type with its slash turned into
 * a dash. If the theme lacks it, a generic icon for the type's family is tried, and any failure
 * falls back to an embedded default SVG.
 */
using System;
using Gtk;

namespace Ozeki
{
    public class OzOSIconResourceProvider_Linux : OzOSIconResourceProvider
    {
        public static void TakeOver()
        {
            OzOSIconResourceProvider.SetInstance(new OzOSIconResourceProvider_Linux());
        }

        byte[] getDefaultIconBytes()
        {
            OzEmbeddedResource resource;
            OzEmbeddedResourceManager.Instance.TryGetResource("OzSystemConfig_icon.svg", out resource);

            return resource.Decompress();
        }

        public override OzImage GetIconResourceFromPath(string filePath, OzOSIconSizeEnum iconSize = OzOSIconSizeEnum.LargeIcon48)
        {
            // Lookups use a fixed 128-pixel size in InitGtk, so iconSize does not affect the
            // result.
            string iconPath = GetIconPathOnLinux(filePath);
            if (String.IsNullOrEmpty(iconPath))
            {
                return OzImageWrapper.Instance.CreateImageFromByteArray(getDefaultIconBytes());
            }
            else
            {
                return OzImageWrapper.Instance.CreateImageFromFile(iconPath);
            }
        }

        private string GetIconPathOnLinux(string fileName)
        {
            try
            {
                // The path is quoted for bash because it travels inside a double-quoted -c
                // argument.
                fileName = EscapingFilename(fileName);

                string cmd = "file --mime-type " + fileName;
                string appToRun = "/bin/bash";
                string arguments = "-c \" " + cmd + " \"";
                string output = OzProcess.OzExecuteAndLog(appToRun, arguments, int.MaxValue, true);
                // file prints "name: type", so the text after the last space is the MIME type. For
                // example, "text/plain" becomes the icon name "text-plain".
                string afterLastOccurrence = SplitAfterLastOccurrence(output);
                afterLastOccurrence = afterLastOccurrence.Replace("/", "-");

                try
                {
                    return InitGtk(afterLastOccurrence).Filename;
                }
                catch
                {
                    // A type with no themed icon of its own, e.g. "application-x-foo", falls back
                    // to "package-x-generic". An unknown family gives null, and the failure that
                    // follows is caught by the outer catch.
                    string iconType = GetStandardMediaType(afterLastOccurrence);
                    return InitGtk(iconType).Filename;
                }
            }
            catch
            {
                return String.Empty;
            }
        }

        private Gtk.IconInfo InitGtk(string type)
        {
            string[] empty = { };
            // GTK is initialised on every lookup; Init.Check returns false instead of throwing
            // when it cannot initialise.
            Gtk.Init.Check(ref empty);

            return Gtk.IconTheme.Default.ChooseIcon(new string[] { type }, 128, 0);
        }

        private string EscapingFilename(string fileName)
        {
            // Wraps the name in single quotes, closing and reopening them around each embedded
            // quote. It then escapes backslashes, double quotes, dollar signs and backticks for
            // the outer double quotes, so it's becomes 'it'\\''s'.
            string newFileName = "'" + fileName.Replace("'", @"'\''") + "'";
            newFileName = newFileName.Replace(@"\", @"\\").Replace("\"", "\\\"").Replace("$", @"\$").Replace("`", @"\`");
            return newFileName;
        }

        private string SplitAfterLastOccurrence(string path)
        {
            int index = path.LastIndexOf(' ');
            return path.Substring(index + 1).TrimEnd(new[] { '\r', '\n' });
        }

        private string GetStandardMediaType(string type)
        {
            if (type.StartsWith("text-"))
                return "text-x-generic";
            else if (type.StartsWith("application-"))
                return "package-x-generic";
            else if (type.StartsWith("video-"))
                return "video-x-generic";
            else if (type.StartsWith("audio-"))
                return "audio-x-generic";
            else if (type.StartsWith("image-"))
                return "image-x-generic";
            else if (type.StartsWith("multipart-"))
                return "multipart-x-generic";
            else if (type.StartsWith("model"))
                return "model-x-generic";
            else if (type.StartsWith("message"))
                return "message-x-generic";

            return null;
        }

    }
}
