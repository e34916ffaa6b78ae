/*
 * Registry of IFileType entries, searchable by MIME type or extension with nullable results,
 * filled one at a time, from a sequence or from an assembly.
 */
using System.Collections.Generic;
using System.Reflection;
using MagicBytesValidator.Models;

namespace MagicBytesValidator.Services;

public interface IMapping
{
    public IReadOnlyList<IFileType> FileTypes { get; }
    public IFileType? FindByMimeType(string mimeType);
    public IFileType? FindByExtension(string extension);
    public void Register(IFileType fileType);
    public void Register(IEnumerable<IFileType> fileTypes);
    public void Register(Assembly assembly);
}
