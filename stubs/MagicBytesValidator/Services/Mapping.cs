// Stand-in for the MagicBytesValidator library (file types recognised by their leading bytes), which no
// served package provides: a small table of common signatures, only what the upload controls call.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MagicBytesValidator.Models;

namespace MagicBytesValidator.Services;

/// <summary>
/// The registry of file types, filled with the common picture, document, archive, audio and video
/// formats. Lookups ignore case and a leading dot; the first registered match wins.
/// </summary>
public class Mapping : IMapping
{
    private readonly List<IFileType> _fileTypes = new List<IFileType>();

    public Mapping()
    {
        Register(DefaultFileTypes());
    }

    public IReadOnlyList<IFileType> FileTypes
    {
        get { lock (_fileTypes) return _fileTypes.ToList(); }
    }

    public IFileType? FindByMimeType(string mimeType)
    {
        if (string.IsNullOrWhiteSpace(mimeType)) return null;
        string m = mimeType.Trim();
        return FileTypes.FirstOrDefault(x => x.MimeTypes != null && x.MimeTypes.Any(y => string.Equals(y, m, StringComparison.OrdinalIgnoreCase)));
    }

    public IFileType? FindByExtension(string extension)
    {
        if (string.IsNullOrWhiteSpace(extension)) return null;
        string e = extension.Trim().TrimStart('.');
        return FileTypes.FirstOrDefault(x => x.Extensions != null && x.Extensions.Any(y => string.Equals(y, e, StringComparison.OrdinalIgnoreCase)));
    }

    public void Register(IFileType fileType)
    {
        if (fileType == null) return;
        lock (_fileTypes) _fileTypes.Add(fileType);
    }

    public void Register(IEnumerable<IFileType> fileTypes)
    {
        foreach (var fileType in fileTypes) Register(fileType);
    }

    /// <summary>
    /// Registers every public IFileType class of the assembly that has a parameterless constructor.
    /// </summary>
    public void Register(Assembly assembly)
    {
        foreach (var type in assembly.GetTypes().Where(t => typeof(IFileType).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
        {
            Register((IFileType)Activator.CreateInstance(type));
        }
    }

    private static byte?[] B(params int[] bytes) => bytes.Select(b => b < 0 ? (byte?)null : (byte)b).ToArray();

    private static byte?[] A(string ascii) => ascii.Select(c => (byte?)c).ToArray();

    private static IEnumerable<IFileType> DefaultFileTypes()
    {
        const int _ = -1;
        byte?[] zip = B(0x50, 0x4B, 0x03, 0x04);
        byte?[] ole = B(0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1);
        return new IFileType[]
        {
            new FileType(new[] { "image/png" }, new[] { "png" }, 0, B(0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A)),
            new FileType(new[] { "image/jpeg" }, new[] { "jpg", "jpeg", "jpe", "jfif" }, 0, B(0xFF, 0xD8, 0xFF)),
            new FileType(new[] { "image/gif" }, new[] { "gif" }, 0, A("GIF87a"), A("GIF89a")),
            new FileType(new[] { "image/bmp" }, new[] { "bmp" }, 0, A("BM")),
            new FileType(new[] { "image/webp" }, new[] { "webp" }, 0, B('R', 'I', 'F', 'F', _, _, _, _, 'W', 'E', 'B', 'P')),
            new FileType(new[] { "image/x-icon", "image/vnd.microsoft.icon" }, new[] { "ico" }, 0, B(0x00, 0x00, 0x01, 0x00)),
            new FileType(new[] { "image/tiff" }, new[] { "tif", "tiff" }, 0, B(0x49, 0x49, 0x2A, 0x00), B(0x4D, 0x4D, 0x00, 0x2A)),
            new FileType(new[] { "image/svg+xml" }, new[] { "svg" }, 0),
            new FileType(new[] { "application/pdf" }, new[] { "pdf" }, 0, A("%PDF")),
            new FileType(new[] { "application/zip" }, new[] { "zip" }, 0, zip, B(0x50, 0x4B, 0x05, 0x06)),
            new FileType(new[] { "application/vnd.openxmlformats-officedocument.wordprocessingml.document" }, new[] { "docx" }, 0, zip),
            new FileType(new[] { "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" }, new[] { "xlsx" }, 0, zip),
            new FileType(new[] { "application/vnd.openxmlformats-officedocument.presentationml.presentation" }, new[] { "pptx" }, 0, zip),
            new FileType(new[] { "application/vnd.oasis.opendocument.text" }, new[] { "odt" }, 0, zip),
            new FileType(new[] { "application/vnd.oasis.opendocument.spreadsheet" }, new[] { "ods" }, 0, zip),
            new FileType(new[] { "application/msword" }, new[] { "doc" }, 0, ole),
            new FileType(new[] { "application/vnd.ms-excel" }, new[] { "xls" }, 0, ole),
            new FileType(new[] { "application/vnd.ms-powerpoint" }, new[] { "ppt" }, 0, ole),
            new FileType(new[] { "application/gzip" }, new[] { "gz", "tgz" }, 0, B(0x1F, 0x8B)),
            new FileType(new[] { "application/x-7z-compressed" }, new[] { "7z" }, 0, B(0x37, 0x7A, 0xBC, 0xAF, 0x27, 0x1C)),
            new FileType(new[] { "application/vnd.rar", "application/x-rar-compressed" }, new[] { "rar" }, 0, A("Rar!")),
            new FileType(new[] { "audio/mpeg" }, new[] { "mp3" }, 0, A("ID3"), B(0xFF, 0xFB), B(0xFF, 0xF3), B(0xFF, 0xF2)),
            new FileType(new[] { "audio/wav", "audio/x-wav" }, new[] { "wav" }, 0, B('R', 'I', 'F', 'F', _, _, _, _, 'W', 'A', 'V', 'E')),
            new FileType(new[] { "audio/ogg", "video/ogg" }, new[] { "ogg", "oga", "ogv" }, 0, A("OggS")),
            new FileType(new[] { "video/mp4", "audio/mp4" }, new[] { "mp4", "m4a", "m4v" }, 4, A("ftyp")),
            new FileType(new[] { "video/webm" }, new[] { "webm" }, 0, B(0x1A, 0x45, 0xDF, 0xA3)),
            new FileType(new[] { "video/x-msvideo" }, new[] { "avi" }, 0, B('R', 'I', 'F', 'F', _, _, _, _, 'A', 'V', 'I', ' ')),
            new FileType(new[] { "text/plain" }, new[] { "txt", "log" }, 0),
            new FileType(new[] { "text/csv" }, new[] { "csv" }, 0),
            new FileType(new[] { "application/json" }, new[] { "json" }, 0),
            new FileType(new[] { "application/xml", "text/xml" }, new[] { "xml" }, 0),
        };
    }
}
