using System.IO;

namespace Ozeki
{
    /// <summary>
    /// A link that downloads a file, showing the file's name.
    /// </summary>
    public class OzGPC_Downloadlink : OzGPC_Container
    {
        public OzGPC_Downloadlink(object path)
        {
            Content = GetLink(path?.ToString());
        }

        /// <summary>
        /// A download link to a file given by its path relative to the web root; an empty path
        /// gives an empty link.
        /// </summary>
        public static OzGPC_Hyperlink GetLink(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
                return new OzGPC_Hyperlink("", "");
            string href = "/" + relativePath.Replace('\\', '/').TrimStart('/');
            return new OzGPC_Hyperlink(href, Path.GetFileName(relativePath)) { Download = true };
        }
    }
}
