// Stand-in for the MagicBytesValidator library (file types recognised by their leading bytes), which no
// served package provides: a small table of common signatures, only what the upload controls call.
using MagicBytesValidator.Models;

namespace MagicBytesValidator.Services;

/// <summary>
/// Checks a stream's leading bytes against a file type; a null mapping uses the default Mapping.
/// </summary>
public class Validator : IValidator
{
    public Validator(Mapping? mapping = null)
    {
        Mapping = mapping ?? new Mapping();
    }

    public Mapping Mapping { get; }

    public async Task<bool> IsValidAsync(Stream fileStream, IFileType fileType, CancellationToken cancellationToken,
        FileByteType validationType = FileByteType.Strict)
    {
        if (fileStream == null || fileType == null) return false;
        int length = fileType is FileType known ? known.HeaderLength : 64;
        var buffer = new byte[length];
        int read = 0;
        while (read < length)
        {
            int n = await fileStream.ReadAsync(buffer.AsMemory(read, length - read), cancellationToken).ConfigureAwait(false);
            if (n == 0) break;
            read += n;
        }
        if (read < length) Array.Resize(ref buffer, read);
        return fileType.Matches(buffer, validationType);
    }
}
