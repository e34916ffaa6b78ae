/*
 * Multipart form upload parameters: a boundary string, plain name and value fields, and a list of
 * file parts.
 */
using System.Collections.Specialized;

namespace Ozeki;
public class OzHttpUploadMultipartFormDataParams : OzHttpDownloadParams
{
    [Obsolete("Do not use it.")]
    public NameValueCollection GetParameters = null!;

    public string Boundary = null!;
    public NameValueCollection StringContentCollection = new();
    public List<OzHttpUploadFilePart> FileContentList = [];
}
