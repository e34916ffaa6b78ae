// Stand-in for the MagicBytesValidator library (file types recognised by their leading bytes), which no
// served package provides: a small table of common signatures, only what the upload controls call.
namespace MagicBytesValidator.Models;

/// <summary>
/// A file type known by its MIME types, extensions and magic byte signatures. A signature is read
/// at its offset; a null byte in it matches any byte. A file matches when it fits any one
/// signature. Types without signatures (plain text formats) match only a Lazy check.
/// </summary>
public class FileType : IFileType
{
    public string[] MimeTypes { get; }
    public string[] Extensions { get; }
    public int Offset { get; }
    public byte?[][] Signatures { get; }

    public FileType(string[] mimeTypes, string[] extensions, int offset, params byte?[][] signatures)
    {
        MimeTypes = mimeTypes;
        Extensions = extensions;
        Offset = offset;
        Signatures = signatures ?? new byte?[0][];
    }

    /// <summary>
    /// Length of the longest signature including its offset: the bytes a check needs.
    /// </summary>
    public int HeaderLength => Signatures.Length == 0 ? 0 : Offset + Signatures.Max(s => s.Length);

    public bool Matches(byte[] fileByteStream, FileByteType type = FileByteType.Strict)
    {
        if (Signatures.Length == 0)
        {
            return type == FileByteType.Lazy;
        }
        if (fileByteStream == null)
        {
            return false;
        }
        foreach (var signature in Signatures)
        {
            if (fileByteStream.Length < Offset + signature.Length)
            {
                continue;
            }
            bool match = true;
            for (int i = 0; i < signature.Length && match; i++)
            {
                match = signature[i] == null || signature[i] == fileByteStream[Offset + i];
            }
            if (match)
            {
                return true;
            }
        }
        return false;
    }
}
