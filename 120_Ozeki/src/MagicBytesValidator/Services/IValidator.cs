/*
 * Declares an async check of a stream against a file type, with strict matching as the default.
 */
using MagicBytesValidator.Models;

namespace MagicBytesValidator.Services;

public interface IValidator
{
    Mapping Mapping { get; }
    
    Task<bool> IsValidAsync(Stream fileStream, IFileType fileType, CancellationToken cancellationToken,
        FileByteType validationType = FileByteType.Strict);
}
