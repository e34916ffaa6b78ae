/*
 * Maps between media API paths and absolute paths inside the data directory, and decides which
 * files a user may read. Incoming relative paths are split into segments, decoded and screened for
 * "." and "..", separators, colons and NUL before being joined to a root. Every result is then
 * rechecked by comparing it to the root plus a trailing separator. Stored media URLs go the other
 * way: external http(s) links pass through, paths in the user's own MediaUploads folder become
 * /api/v2/media/{mediaId}, and other DataDir paths become /api/v2/media/files links. Helpers also
 * clean client file names and build Content-Disposition headers.
 */
using Ozeki.HttpApiV2.Models;
using System;
using System.IO;
using System.Text;

namespace Ozeki;

/// <summary>
/// Resolves API-relative file identifiers to absolute paths under allowed Ozeki data roots.
/// Global <c>/api/v2/media/files/{*filePath}</c> is restricted to DataDir; per-user
/// <c>/api/v2/media/{mediaId}</c> is limited to that user's MediaUploads folder.
/// </summary>
public static class OzMediaPathResolver
{
    public const string MetadataFileName = "metadata.json";
    public const string MediaUploadsDir = "MediaUploads";

    /// <summary>
    /// On Windows, "C:\Data\x" counts as under "c:\data\". Elsewhere the case must match exactly.
    /// </summary>
    private static readonly StringComparison PathComparison = OperatingSystem.IsWindows()
        ? StringComparison.OrdinalIgnoreCase
        : StringComparison.Ordinal;

    /// <summary>Validates the per-user media folder id: letters and digits only.</summary>
    public static bool IsValidMediaId(string mediaId)
    {
        // Only ASCII letters and digits pass. For example, "ab12" is valid, while "ab-12", "é1" or
        // "a.b" are not.
        if (string.IsNullOrWhiteSpace(mediaId))
        {
            return false;
        }

        foreach (char ch in mediaId)
        {
            if (!char.IsAsciiLetterOrDigit(ch))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>Builds the client-facing URL for a per-user upload folder id.</summary>
    public static string ToUserMediaApiUrl(string mediaId)
    {
        // The id is neither validated nor escaped here.
        return "/api/v2/media/" + mediaId;
    }

    /// <summary>Builds the client-facing URL for a global DataDir-relative file path.</summary>
    public static string ToGlobalFileApiUrl(string dataDir, string fullPath)
    {
        return "/api/v2/media/files/" + ToApiRelativePath(dataDir, fullPath);
    }

    /// <summary>Per-user folder name under MediaUploads (without id segment).</summary>
    public static string GetUserDirName(OzC user)
    {
        ArgumentNullException.ThrowIfNull(user);
        return CyneTraStrings.ToFileName(user.ID);
    }

    public static string GetMediaUploadsRoot(string dataDir)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(dataDir);
        return Path.Combine(dataDir, MediaUploadsDir);
    }

    public static string GetUserMediaRoot(string dataDir, OzC user)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(dataDir);
        string userDirName = GetUserDirName(user);
        return Path.Combine(dataDir, MediaUploadsDir, userDirName);
    }

    /// <summary>
    /// Resolves a relative path under a root directory and requires the result to stay under that root.
    /// </summary>
    public static bool TryResolveUnderRoot(string rootDir, string rawRelativePath, out string fullPath)
    {
        fullPath = string.Empty;
        if (string.IsNullOrWhiteSpace(rootDir) || string.IsNullOrWhiteSpace(rawRelativePath))
        {
            return false;
        }

        if (!TryNormalizeRelativePath(rawRelativePath, out string normalizedRelative))
        {
            return false;
        }

        // The trailing separator stops a sibling such as "/data/uploads2" from matching the root
        // "/data/uploads". The StartsWith check is a second guard after segment screening.
        string rootFull = EnsureTrailingSeparator(Path.GetFullPath(rootDir));
        string candidate = Path.GetFullPath(Path.Combine(rootFull, normalizedRelative));
        if (!candidate.StartsWith(rootFull, PathComparison))
        {
            return false;
        }

        fullPath = candidate;
        return true;
    }

    public static bool IsPathUnderDirectory(string fullPath, string directoryPath)
    {
        if (string.IsNullOrWhiteSpace(fullPath) || string.IsNullOrWhiteSpace(directoryPath))
        {
            return false;
        }

        string rootFull = EnsureTrailingSeparator(Path.GetFullPath(directoryPath));
        // Both paths are made absolute first. The directory itself does not count as under itself:
        // "/data" does not start with "/data/".
        return Path.GetFullPath(fullPath).StartsWith(rootFull, PathComparison);
    }

    /// <summary>
    /// The file must lie inside dataDir. After that, AllowFullDataDirAccess grants everything;
    /// otherwise the file must be in the user's own MediaUploads folder or under a configured
    /// allowed path. A null user or config throws.
    /// </summary>
    public static bool IsAuthorizedForDataDirFile(
        string fullPath,
        string dataDir,
        OzC user,
        OzConf_C_HttpUser config)
    {
        ArgumentNullException.ThrowIfNull(user);
        ArgumentNullException.ThrowIfNull(config);

        if (!IsPathUnderDirectory(fullPath, dataDir))
        {
            return false;
        }

        if (config.AllowFullDataDirAccess)
        {
            return true;
        }

        string userMediaRoot = GetUserMediaRoot(dataDir, user);
        if (IsPathUnderDirectory(fullPath, userMediaRoot))
        {
            return true;
        }

        return IsUnderAnyAllowedRelativePath(fullPath, dataDir, config);
    }

    /// <summary>Resolves an operator-configured relative path and requires the result to stay under the root.</summary>
    public static bool TryResolveRelativeConfigPath(string rootDir, string rawRelativePath, out string fullPath)
    {
        fullPath = string.Empty;
        if (string.IsNullOrWhiteSpace(rootDir) || string.IsNullOrWhiteSpace(rawRelativePath))
        {
            return false;
        }

        if (!TryNormalizeConfigRelativePath(rawRelativePath, out string normalizedRelative))
        {
            return false;
        }

        try
        {
            string rootFull = EnsureTrailingSeparator(Path.GetFullPath(rootDir));
            string candidate = Path.GetFullPath(Path.Combine(rootFull, normalizedRelative));
            if (!candidate.StartsWith(rootFull, PathComparison))
            {
                return false;
            }

            fullPath = candidate;
            return true;
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return false;
        }
    }

    public static bool IsMetadataFile(string fullPath)
    {
        string fileName = Path.GetFileName(fullPath);
        // Compares only the file name, ignoring case, so "a/Metadata.JSON" also matches.
        return fileName.Equals(MetadataFileName, StringComparison.OrdinalIgnoreCase);
    }

    public static string ToApiRelativePath(string dataDir, string fullPath)
    {
        string rootFull = Path.GetFullPath(dataDir);
        string rawRelative = Path.GetRelativePath(rootFull, Path.GetFullPath(fullPath));
        // Produces a forward-slash path for URLs, for example "C:\Data" and "C:\Data\x\y.png" give
        // "x/y.png". Segments are not escaped. MapLocalPathToApiUrl checks that the path is inside
        // dataDir before reaching here.
        return rawRelative.Replace('\\', '/');
    }

    /// <summary>
    /// Returns (url, mediaId). Blank input, a relative non-file value, or a local path outside
    /// dataDir gives (null, null). An http or https URL is returned trimmed and unchanged, with no
    /// mediaId.
    /// </summary>
    public static OzTransformedMediaUrl TransformStoredMediaUrl(string? rawStoredUrl, string dataDir, OzC? user)
    {
        if (string.IsNullOrWhiteSpace(rawStoredUrl))
        {
            return new OzTransformedMediaUrl(null, null);
        }

        string value = rawStoredUrl.Trim();
        if (IsExternalHttpUrl(value))
        {
            return new OzTransformedMediaUrl(value, null);
        }

        if (!TryExtractLocalFilePath(value, out string localPath))
        {
            return new OzTransformedMediaUrl(null, null);
        }

        return MapLocalPathToApiUrl(localPath, dataDir, user);
    }

    /// <summary>
    /// Strips path components and control characters from a client-supplied file name.
    /// </summary>
    public static string? SanitizeFileName(string? headerValue)
    {
        if (string.IsNullOrWhiteSpace(headerValue))
        {
            return null;
        }

        // Backslashes become slashes first, so Path.GetFileName drops directories on any OS:
        // "..\x\a.txt" gives "a.txt".
        string normalized = headerValue.Replace('\\', '/');
        string raw = Path.GetFileName(normalized).Trim();
        string safe = StripControlCharacters(raw);
        return string.IsNullOrWhiteSpace(safe) ? null : safe;
    }

    /// <summary>Builds an Content-Disposition value with ASCII fallback and UTF-8 encoded name.</summary>
    public static string BuildContentDispositionHeader(string fileName)
    {
        string asciiFallback = BuildAsciiFallback(fileName);
        string encoded = Uri.EscapeDataString(fileName);
        // Example: "résumé.pdf" gives filename="r_sum_.pdf" and
        // filename*=UTF-8''r%C3%A9sum%C3%A9.pdf.
        return $"inline; filename=\"{asciiFallback}\"; filename*=UTF-8''{encoded}";
    }

    private static bool IsExternalHttpUrl(string value)
    {
        return Uri.TryCreate(value, UriKind.Absolute, out Uri? uri)
               && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    /// <summary>Extracts a local absolute path from a file:// URL or a bare rooted path.</summary>
    private static bool TryExtractLocalFilePath(string value, out string localPath)
    {
        localPath = string.Empty;
        if (Uri.TryCreate(value, UriKind.Absolute, out Uri? uri) && uri.IsFile)
        {
            localPath = Path.GetFullPath(uri.LocalPath);
            return true;
        }

        // Relative values are never accepted as local paths.
        if (!Path.IsPathRooted(value))
        {
            return false;
        }

        try
        {
            localPath = Path.GetFullPath(value);
            return true;
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return false;
        }
    }

    private static OzTransformedMediaUrl MapLocalPathToApiUrl(string localPath, string dataDir, OzC? user)
    {
        if (string.IsNullOrWhiteSpace(dataDir) || !IsPathUnderDirectory(localPath, dataDir))
        {
            return new OzTransformedMediaUrl(null, null);
        }

        // A path in the user's folder without a valid id segment falls back to the global files
        // URL.
        if (user != null && TryExtractUserMediaId(localPath, dataDir, user, out string mediaId))
        {
            return new OzTransformedMediaUrl(ToUserMediaApiUrl(mediaId), mediaId);
        }

        string globalUrl = ToGlobalFileApiUrl(dataDir, localPath);
        return new OzTransformedMediaUrl(globalUrl, null);
    }

    private static bool TryExtractUserMediaId(string localPath, string dataDir, OzC user, out string mediaId)
    {
        mediaId = string.Empty;
        string userMediaRoot = GetUserMediaRoot(dataDir, user);
        if (!IsPathUnderDirectory(localPath, userMediaRoot))
        {
            return false;
        }

        // The id is the first segment below the user's media root. For example,
        // ".../MediaUploads/u/abc123/photo.jpg" gives "abc123/photo.jpg" and then id "abc123". A
        // file directly in the root has no separator and so yields no id.
        string rawRelative = Path.GetRelativePath(Path.GetFullPath(userMediaRoot), Path.GetFullPath(localPath))
            .Replace('\\', '/');
        int separatorIndex = rawRelative.IndexOf('/');
        if (separatorIndex <= 0)
        {
            return false;
        }

        string candidateId = rawRelative[..separatorIndex];
        if (!IsValidMediaId(candidateId))
        {
            return false;
        }

        mediaId = candidateId;
        return true;
    }

    private static bool IsUnderAnyAllowedRelativePath(string fullPath, string dataDir, OzConf_C_HttpUser config)
    {
        foreach (string rootRelative in config.GetAllowedRelativePaths())
        {
            // Entries that fail to resolve are skipped, not treated as errors. The first matching
            // root grants access.
            if (!TryResolveRelativeConfigPath(dataDir, rootRelative, out string rootDir))
            {
                continue;
            }

            if (IsPathUnderDirectory(fullPath, rootDir))
            {
                return true;
            }
        }

        return false;
    }

    private static bool TryNormalizeConfigRelativePath(string rawRelativePath, out string normalized)
    {
        normalized = string.Empty;
        string trimmed = rawRelativePath.Trim();
        // The explicit slash checks refuse "/x" and "\x" on every OS. Drive forms such as "C:x"
        // are caught later by the ':' segment rule.
        if (trimmed.Length == 0 || Path.IsPathRooted(trimmed) || trimmed.StartsWith('/') || trimmed.StartsWith('\\'))
        {
            return false;
        }

        string[] segments = trimmed.Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (segments.Length == 0)
        {
            return false;
        }

        foreach (string segment in segments)
        {
            if (!IsSafeConfigSegment(segment))
            {
                return false;
            }
        }

        normalized = Path.Combine(segments);
        // The final rootedness test guards against a combined path that still resolves as
        // absolute.
        return !Path.IsPathRooted(normalized);
    }

    private static bool IsSafeConfigSegment(string segment)
    {
        return !string.IsNullOrWhiteSpace(segment)
               && segment != "."
               && segment != ".."
               && !segment.Contains('\0')
               && !segment.Contains(':');
    }

    private static bool TryNormalizeRelativePath(string rawRelativePath, out string normalized)
    {
        normalized = string.Empty;
        // Empty segments are dropped, so "a//b/" becomes "a" and "b". Input made only of slashes
        // fails.
        string[] segments = rawRelativePath.Replace('\\', '/')
            .Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (segments.Length == 0)
        {
            return false;
        }

        string[] decoded = new string[segments.Length];
        for (int i = 0; i < segments.Length; i++)
        {
            if (!TryDecodeSafeSegment(segments[i], out string segment))
            {
                return false;
            }

            decoded[i] = segment;
        }

        normalized = Path.Combine(decoded);
        return !Path.IsPathRooted(normalized);
    }

    private static bool TryDecodeSafeSegment(string rawSegment, out string segment)
    {
        segment = string.Empty;

        string value;
        try
        {
            // Decoding happens after splitting, so an encoded separator stays inside its segment
            // and is rejected below.
            value = Uri.UnescapeDataString(rawSegment);
        }
        catch (UriFormatException)
        {
            return false;
        }

        if (string.IsNullOrWhiteSpace(value) || value == "." || value == "..")
        {
            return false;
        }

        if (value.IndexOfAny(['\0', '/', '\\', ':']) >= 0)
        {
            return false;
        }

        segment = value;
        return true;
    }

    private static string EnsureTrailingSeparator(string path)
    {
        // For example, "/data" becomes "/data/", while "/data/" stays unchanged.
        return path.EndsWith(Path.DirectorySeparatorChar)
            ? path
            : path + Path.DirectorySeparatorChar;
    }

    private static string StripControlCharacters(string input)
    {
        StringBuilder sb = new(input.Length);
        foreach (char ch in input)
        {
            if (ch >= 32 && ch != 127)
            {
                sb.Append(ch);
            }
        }

        return sb.ToString().Trim();
    }

    private static string BuildAsciiFallback(string fileName)
    {
        StringBuilder sb = new(fileName.Length);
        foreach (char ch in fileName)
        {
            // Non-printable-ASCII characters, quotes and backslashes each become "_" so the quoted
            // filename stays valid. The length is preserved, so only empty input gives "file".
            if (ch >= 32 && ch <= 126 && ch != '"' && ch != '\\')
            {
                sb.Append(ch);
            }
            else
            {
                sb.Append('_');
            }
        }

        return sb.Length > 0 ? sb.ToString() : "file";
    }
}
