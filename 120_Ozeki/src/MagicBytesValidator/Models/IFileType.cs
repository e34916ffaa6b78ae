/*
 * File type contract: MIME types, extensions, and a check of file bytes in Strict mode by default
 * or Lazy mode.
 */
namespace MagicBytesValidator.Models;

public enum FileByteType
{
    Strict,
    Lazy
}

public interface IFileType
{
    public string[] MimeTypes { get; }
    public string[] Extensions { get; }

    public bool Matches(byte[] fileByteStream, FileByteType type = FileByteType.Strict);
}
