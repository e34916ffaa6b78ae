/*
 * Adds to the HTTP request parameters the local path of a file to upload.
 */
using System.Collections.Specialized;

namespace Ozeki;
public class OzHttpUploadFileParams : OzHttpDownloadParams
{
    public string FilePathToUpload = null!;

    [Obsolete("Do not use it.")]
    public NameValueCollection RequestParameters = null!;
}
