/*
 * Declares async lookups that identify file types from a stream's content, returning every match,
 * close matches, or one unambiguous type whose result may be null.
 */
using MagicBytesValidator.Models;

namespace MagicBytesValidator.Services.Streams;

public interface IStreamFileTypeProvider
{
    [Obsolete("Use TryFindUnambiguousAsync instead.")]
    Task<IFileType?> FindByMagicByteSequenceAsync(Stream stream, CancellationToken cancellationToken);

    Task<IEnumerable<IFileType>> FindAllMatchesAsync(Stream stream, CancellationToken cancellationToken);

    Task<IEnumerable<IFileType>> FindCloseMatchesAsync(Stream stream, CancellationToken cancellationToken);

    Task<IFileType?> TryFindUnambiguousAsync(Stream stream, CancellationToken cancellationToken);
}
