using System.IO;

namespace Ozeki
{
    /// <summary>
    /// A grid cell showing an image, given by its path relative to the web root, as a link that
    /// downloads it; an empty path gives an empty link.
    /// </summary>
    public class OzGPC_ImageDownloadLink : OzGPC_Container
    {
        public OzGPC_ImageDownloadLink(object path)
        {
            string relativePath = path?.ToString();
            if (string.IsNullOrEmpty(relativePath))
            {
                Content = new OzGPC_Hyperlink("", "");
                return;
            }
            string href = "/" + relativePath.Replace('\\', '/').TrimStart('/');
            Content = new OzGPC_Hyperlink(href, new OzGPC_Image(href, Path.GetFileName(relativePath), "max-width: 64px; max-height: 64px;")) { Download = true };
        }
    }
}
