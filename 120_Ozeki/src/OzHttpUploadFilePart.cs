/*
 * One file part of a multipart upload. When no ContentType is set, it stays
 * application/octet-stream.
 */
namespace Ozeki;
public class OzHttpUploadFilePart
{
    public string Name = null!;
    public string Filename = null!;
    public string ContentType = "application/octet-stream";
    public string FullPath = null!;
}
