/*
 * Stores uploaded files on disk, one randomly named directory per upload under a per-user media
 * root, each holding a "content.<ext>" file and a metadata.json. An upload runs under a per-user
 * lock: it sums the sizes of unexpired directories while deleting expired ones, checks the
 * declared length against the per-file and total limits, streams the body to a temporary file
 * while re-checking both limits per chunk, then moves it into a new random directory and writes
 * metadata. Resolving, listing and deleting map a media ID to a directory under the user root and
 * treat expired entries as gone by deleting them. Limits come from the user's HTTP user
 * configuration, or a default configuration for other connection types.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Ozeki.HttpApiV2.Models;

namespace Ozeki
{
    //
    // ##########################################################
    // OzMediaStorageService
    // ##########################################################
    //
    /// <summary>
    /// Streams user-uploaded files to disk under each user's media root,
    /// tracks per-user quota usage, purges expired directories, and resolves stored files.
    /// </summary>
    public sealed class OzMediaStorageService
    {
        /// <summary>
        /// 65,536 bytes, used both as the file stream buffer and as the read chunk size, so limits
        /// are checked once per chunk read.
        /// </summary>
        private const int StreamBufferSize = 64 * 1024;
        /// <summary>
        /// Length of each generated media ID, which is also the directory name.
        /// </summary>
        private const int RandomDirLength = 15;
        /// <summary>
        /// Used when the content type maps to no extension, giving a stored name of "content.bin".
        /// </summary>
        private const string FallbackExtension = "bin";
        /// <summary>
        /// Temporary files sit directly in the user root rather than in a subdirectory, so the
        /// directory-based usage sums and listings never see them.
        /// </summary>
        private const string TempFileSuffix = ".tmp";

        /// <summary>
        /// Static, so every instance shares these lock objects; the case-insensitive comparer makes
        /// user directory names that differ only in case share one lock.
        /// </summary>
        private static readonly ConcurrentDictionary<string, object> UserLocks =
            new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Invoked on every DataDir access, so each call uses the provider's current value.
        /// </summary>
        private readonly Func<string> _dataDirProvider;

        /// <summary>
        /// Creates a service that uses the system data directory.
        /// </summary>
        public OzMediaStorageService()
            : this(() => ZenbeNex.DataDir)
        {
        }

        /// <summary>
        /// Creates a service using a custom data directory provider.
        /// </summary>
        public OzMediaStorageService(Func<string> dataDirProvider)
        {
            ArgumentNullException.ThrowIfNull(dataDirProvider);
            _dataDirProvider = dataDirProvider;
        }

        /// <summary>Gets the data directory used for media storage.</summary>
        public string DataDir => _dataDirProvider();

        /// <summary>Resolves the effective media configuration for a connected user.</summary>
        public static OzConf_C_HttpUser ResolveMediaConfig(OzC user)
        {
            // Falls back to a freshly built default configuration when the user is not an HTTP
            // user or has no configuration.
            return (user as OzC_HttpUser)?.ConfigOfImpl ?? new OzConf_C_HttpUser();
        }

        /// <summary>Resolves the validity time for a user.</summary>
        public static TimeSpan ResolveValidityTime(OzC user)
        {
            return ResolveMediaConfig(user).GetEffectiveMaxFileValidityTime();
        }

        /// <summary>Resolves the validity time for an owner connection ID, if the connection exists.</summary>
        public static bool TryResolveOwnerValidityTime(string ownerConnectionId, out TimeSpan validityTime)
        {
            // Left at zero whenever the method returns false.
            validityTime = default;
            if (string.IsNullOrWhiteSpace(ownerConnectionId))
            {
                return false;
            }

            // A null result means the connection manager knows no connection with this ID.
            OzC owner = OzConnectionManager.Instance[ownerConnectionId];
            if (owner == null)
            {
                return false;
            }

            validityTime = ResolveValidityTime(owner);
            return true;
        }

        /// <summary>
        /// Saves a streamed HTTP upload for the specified user and returns item metadata.
        /// </summary>
        public OzMediaItem SaveStreamedUpload(
            OzC user,
            Stream inputStream,
            long declaredContentLength,
            string contentType,
            string sanitizedFileName)
        {
            ArgumentNullException.ThrowIfNull(user);
            ArgumentNullException.ThrowIfNull(inputStream);

            // Limits are read once before locking, so the whole upload is checked against one
            // consistent set of values.
            var config = ResolveMediaConfig(user);
            long maxFileBytes = config.GetEffectiveMaxUploadedFileSizeBytes();
            long maxTotalBytes = config.GetEffectiveMaxTotalStorageBytes();
            TimeSpan validityTime = config.GetEffectiveMaxFileValidityTime();
            string userMediaRoot = OzMediaPathResolver.GetUserMediaRoot(DataDir, user);

            // Serializes uploads for the same user, so the usage sum and the write cannot
            // interleave with another upload by that user. Resolve, list and delete do not take
            // this lock.
            lock (UserLocks.GetOrAdd(OzMediaPathResolver.GetUserDirName(user), _ => new object()))
            {
                return SaveStreamedUploadLocked(
                    user.ID,
                    userMediaRoot,
                    inputStream,
                    declaredContentLength,
                    contentType,
                    sanitizedFileName,
                    maxFileBytes,
                    maxTotalBytes,
                    validityTime);
            }
        }

        /// <summary>Resolves an active stored file for the specified user, or <c>null</c> when missing or expired.</summary>
        public OzResolvedUserMedia? ResolveActiveUserMedia(OzC user, string? mediaId, DateTimeOffset? now = null)
        {
            ArgumentNullException.ThrowIfNull(user);
            // Invalid IDs are rejected before any path is built from them.
            if (!OzMediaPathResolver.IsValidMediaId(mediaId))
            {
                return null;
            }

            string userMediaRoot = OzMediaPathResolver.GetUserMediaRoot(DataDir, user);
            string mediaDir = Path.Combine(userMediaRoot, mediaId!);
            // The containment check keeps the combined path from pointing outside the user's media
            // root.
            if (!OzMediaPathResolver.IsPathUnderDirectory(mediaDir, userMediaRoot) || !Directory.Exists(mediaDir))
            {
                return null;
            }

            // A caller-supplied time takes precedence over the current clock.
            DateTimeOffset current = now ?? DateTimeOffset.Now;
            // Missing or unreadable metadata yields null but leaves the directory in place.
            if (!TryReadMetadata(mediaDir, out var metadata) || metadata == null)
            {
                return null;
            }

            TimeSpan validityTime = ResolveValidityTime(user);
            // Expiry is judged with the user's current validity time, and an expired entry is
            // deleted on access.
            if (metadata.IsExpired(current, validityTime))
            {
                TryDeleteDirectory(mediaDir);
                return null;
            }

            var mediaFile = FindPrimaryMediaFile(mediaDir, metadata);
            if (mediaFile == null)
            {
                return null;
            }

            // The ID stored in metadata wins; the requested ID is used only when that field is
            // blank.
            return new OzResolvedUserMedia(
                string.IsNullOrWhiteSpace(metadata.MediaId) ? mediaId! : metadata.MediaId,
                mediaFile.FullName,
                metadata);
        }

        /// <summary>Lists active (non-expired) media belonging to the specified user.</summary>
        public List<OzMediaItem> ListActiveMedia(OzC user, DateTimeOffset now)
        {
            ArgumentNullException.ThrowIfNull(user);
            string userMediaRoot = OzMediaPathResolver.GetUserMediaRoot(DataDir, user);
            var result = new List<OzMediaItem>();
            // A user with no media root gets an empty list, and no directory is created.
            if (!Directory.Exists(userMediaRoot))
            {
                return result;
            }

            TimeSpan validityTime = ResolveValidityTime(user);
            foreach (string dir in Directory.EnumerateDirectories(userMediaRoot))
            {
                // Directories without readable metadata or a content file are skipped, and expired
                // ones are deleted as a side effect.
                var item = TryBuildActiveMediaItem(dir, now, validityTime);
                if (item != null)
                {
                    result.Add(item);
                }
            }

            return result;
        }

        /// <summary>Deletes a stored file package owned by the specified user.</summary>
        public bool TryDeleteUserMedia(OzC user, string? mediaId)
        {
            ArgumentNullException.ThrowIfNull(user);
            if (!OzMediaPathResolver.IsValidMediaId(mediaId))
            {
                return false;
            }

            string userMediaRoot = OzMediaPathResolver.GetUserMediaRoot(DataDir, user);
            string mediaDir = Path.Combine(userMediaRoot, mediaId!);
            if (!OzMediaPathResolver.IsPathUnderDirectory(mediaDir, userMediaRoot) || !Directory.Exists(mediaDir))
            {
                return false;
            }

            // False means the directory vanished or could not be deleted.
            return TryDeleteDirectory(mediaDir);
        }

        /// <summary>Attempts to read <c>metadata.json</c> for a storage directory.</summary>
        public static bool TryReadMetadata(string directoryPath, out OzMediaMetadata? metadata)
        {
            metadata = null;
            string metadataPath = Path.Combine(directoryPath, "metadata.json");
            if (!File.Exists(metadataPath))
            {
                return false;
            }

            try
            {
                string json = File.ReadAllText(metadataPath);
                metadata = OzMediaMetadataJson.Deserialize(json);
                // A deserializer result of null also counts as failure.
                return metadata != null;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is JsonException)
            {
                // Only I/O, access and JSON errors are swallowed; any other exception propagates.
                return false;
            }
        }

        /// <summary>Best-effort recursive delete of a media storage directory.</summary>
        public static bool TryDeleteDirectory(string directoryPath)
        {
            // A missing directory reports false rather than counting as deleted.
            if (!Directory.Exists(directoryPath))
            {
                return false;
            }

            try
            {
                Directory.Delete(directoryPath, true);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Computes active usage under a user's media root, deleting expired directories along the way.
        /// </summary>
        public static long CalculateActiveUsageAndPurgeExpired(
            string userMediaRoot,
            DateTimeOffset now,
            TimeSpan validityTime)
        {
            // Zero when the user has never uploaded anything.
            if (!Directory.Exists(userMediaRoot))
            {
                return 0L;
            }

            long active = 0L;
            foreach (string dir in Directory.EnumerateDirectories(userMediaRoot))
            {
                // Directories whose metadata cannot be read are still counted at full size rather
                // than purged.
                active += GetActiveDirectorySizeOrPurge(dir, now, validityTime);
            }

            return active;
        }

        /// <summary>
        /// Runs only inside the per-user lock taken by SaveStreamedUpload.
        /// </summary>
        private static OzMediaItem SaveStreamedUploadLocked(
            string ownerConnectionId,
            string userMediaRoot,
            Stream inputStream,
            long declaredContentLength,
            string contentType,
            string sanitizedFileName,
            long maxFileBytes,
            long maxTotalBytes,
            TimeSpan validityTime)
        {
            // One timestamp serves both the purge and the new item's creation time.
            DateTimeOffset now = DateTimeOffset.Now;
            // Purging first lets expired uploads free quota. For example, with 600 bytes active,
            // 300 of them expired, and a 1,000-byte quota, a 600-byte upload fits after the purge.
            long activeUsage = CalculateActiveUsageAndPurgeExpired(userMediaRoot, now, validityTime);

            // Rejects a known oversize upload before anything is written to disk.
            ValidateDeclaredLength(declaredContentLength, activeUsage, maxFileBytes, maxTotalBytes);

            Directory.CreateDirectory(userMediaRoot);
            // Each temp name is 32 hex digits from the GUID plus ".tmp".
            string tempPath = Path.Combine(userMediaRoot, Guid.NewGuid().ToString("N") + TempFileSuffix);

            long contentLength = StreamToTempFileWithLimits(
                inputStream,
                tempPath,
                activeUsage,
                maxFileBytes,
                maxTotalBytes);

            return FinalizeUploadedFile(
                ownerConnectionId,
                userMediaRoot,
                tempPath,
                contentLength,
                contentType,
                sanitizedFileName,
                now,
                validityTime);
        }

        /// <summary>
        /// A negative declared length means the length is unknown and is not checked here; the
        /// streaming checks still apply. With 900 bytes active, a 1,000-byte quota and 200
        /// declared, 1,100 &gt; 1,000 raises InsufficientStorage.
        /// </summary>
        private static void ValidateDeclaredLength(long declaredLength, long activeUsage, long maxFileBytes, long maxTotalBytes)
        {
            if (declaredLength < 0)
            {
                return;
            }

            // The per-file check runs first, so a request breaking both limits reports
            // PayloadTooLarge.
            if (declaredLength > maxFileBytes)
            {
                throw OzHttpApiV2Exception.PayloadTooLarge(
                    $"Uploaded file size ({declaredLength} bytes) exceeds the maximum allowed limit of {maxFileBytes} bytes.");
            }

            if (activeUsage + declaredLength > maxTotalBytes)
            {
                throw OzHttpApiV2Exception.InsufficientStorage(
                    $"Upload would exceed the user's total media storage quota of {maxTotalBytes} bytes.");
            }
        }

        /// <summary>
        /// Deletes the partial temp file on any failure, including limit violations, then rethrows
        /// the original exception.
        /// </summary>
        private static long StreamToTempFileWithLimits(
            Stream inputStream,
            string tempPath,
            long activeUsage,
            long maxFileBytes,
            long maxTotalBytes)
        {
            try
            {
                return WriteStreamCountingBytes(inputStream, tempPath, activeUsage, maxFileBytes, maxTotalBytes);
            }
            catch
            {
                TryDeleteFile(tempPath);
                throw;
            }
        }

        private static long WriteStreamCountingBytes(
            Stream inputStream,
            string tempPath,
            long activeUsage,
            long maxFileBytes,
            long maxTotalBytes)
        {
            // CreateNew throws if the path already exists; FileShare.None blocks other opens while
            // writing.
            using var output = new FileStream(
                tempPath,
                FileMode.CreateNew,
                FileAccess.Write,
                FileShare.None,
                StreamBufferSize);

            var buffer = new byte[StreamBufferSize];
            long total = 0L;
            int bytesRead;

            // Reads until the stream reports zero bytes, meaning end of input.
            while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                total += bytesRead;
                // Checked before writing, so a chunk that crosses a limit is never written. With a
                // 100,000-byte file limit, the second 65,536-byte chunk makes 131,072 and throws,
                // leaving 65,536 bytes for the caller to delete.
                EnforceLimits(total, activeUsage, maxFileBytes, maxTotalBytes);
                output.Write(buffer, 0, bytesRead);
            }

            // The count of bytes actually received, which can differ from the declared length.
            return total;
        }

        private static void EnforceLimits(long totalBytes, long activeUsage, long maxFileBytes, long maxTotalBytes)
        {
            if (totalBytes > maxFileBytes)
            {
                throw OzHttpApiV2Exception.PayloadTooLarge(
                    $"Uploaded file exceeds the maximum allowed limit of {maxFileBytes} bytes.");
            }

            // activeUsage stays fixed for the whole upload; only this upload's byte count grows.
            if (activeUsage + totalBytes > maxTotalBytes)
            {
                throw OzHttpApiV2Exception.InsufficientStorage(
                    $"Upload exceeds the user's total media storage quota of {maxTotalBytes} bytes.");
            }
        }

        private static OzMediaItem FinalizeUploadedFile(
            string ownerConnectionId,
            string userMediaRoot,
            string tempPath,
            long contentLength,
            string contentType,
            string sanitizedFileName,
            DateTimeOffset now,
            TimeSpan validityTime)
        {
            // The directory is created first so the content file can be moved straight into it.
            var (mediaId, mediaDir) = CreateUniqueRandomDirectory(userMediaRoot);

            try
            {
                string extension = ResolveExtension(contentType);
                // The stored name never uses the uploaded name; that name is kept only as the
                // display name in metadata.
                string storedFileName = "content." + extension;
                string finalFilePath = Path.Combine(mediaDir, storedFileName);
                // File.Move throws if the target exists, which a freshly created directory rules
                // out.
                File.Move(tempPath, finalFilePath);

                DateTimeOffset createdAt = now.ToLocalTime();
                // For example, created at 10:00 with 24 hours of validity gives an end time of
                // 10:00 the next day. Metadata stores only the creation time, so reads recompute
                // expiry from it and the current validity setting.
                DateTimeOffset validityEndTime = createdAt.Add(validityTime).ToLocalTime();
                var metadata = new OzMediaMetadata(
                    mediaId,
                    ownerConnectionId,
                    storedFileName,
                    sanitizedFileName,
                    contentType,
                    createdAt);

                // Written after the move, so a failure here leaves no metadata, and the catch
                // block removes the directory.
                File.WriteAllText(
                    Path.Combine(mediaDir, "metadata.json"),
                    OzMediaMetadataJson.Serialize(metadata));

                string apiUrl = OzMediaPathResolver.ToUserMediaApiUrl(mediaId);
                return new OzMediaItem(
                    mediaId,
                    apiUrl,
                    sanitizedFileName,
                    contentLength,
                    contentType,
                    createdAt,
                    validityEndTime);
            }
            catch
            {
                // After a successful move the temp file is already gone and this call does
                // nothing; deleting the directory removes the moved content.
                TryDeleteFile(tempPath);
                TryDeleteDirectory(mediaDir);
                throw;
            }
        }

        private static string ResolveExtension(string contentType)
        {
            // Whitespace and leading dots are trimmed, so " .JPG" becomes "jpg" after lowercasing.
            string? ext = OzHTTPContentType.GetExtension(contentType)?.Trim().TrimStart('.');
            if (!string.IsNullOrWhiteSpace(ext))
            {
                return ext.ToLowerInvariant();
            }

            return FallbackExtension;
        }

        private static (string mediaId, string mediaDir) CreateUniqueRandomDirectory(string userMediaRoot)
        {
            const int maxAttempts = 10;
            for (int attempt = 0; attempt < maxAttempts; attempt++)
            {
                // Lowercased so that media IDs are all one case.
                string mediaId = CyneTraStrings.RandomString(RandomDirLength, false).ToLowerInvariant();
                string mediaDir = Path.Combine(userMediaRoot, mediaId);
                if (!Directory.Exists(mediaDir))
                {
                    Directory.CreateDirectory(mediaDir);
                    return (mediaId, mediaDir);
                }
            }

            // Raised only after ten consecutive names already existed.
            throw OzHttpApiV2Exception.InternalServerError("Could not allocate a unique media directory.");
        }

        /// <summary>
        /// Returns null for a directory with unreadable metadata, an expired entry (which is
        /// deleted) or a missing content file.
        /// </summary>
        private static OzMediaItem? TryBuildActiveMediaItem(string dir, DateTimeOffset now, TimeSpan validityTime)
        {
            if (!TryReadMetadata(dir, out var metadata) || metadata == null)
            {
                return null;
            }

            if (metadata.IsExpired(now, validityTime))
            {
                TryDeleteDirectory(dir);
                return null;
            }

            var mediaFile = FindPrimaryMediaFile(dir, metadata);
            if (mediaFile == null)
            {
                return null;
            }

            // Falls back to the directory name when metadata has no ID.
            string mediaId = string.IsNullOrWhiteSpace(metadata.MediaId) ? Path.GetFileName(dir) : metadata.MediaId;
            // A missing creation time counts as now, so such an item shows a full validity window.
            DateTimeOffset createdAt = (metadata.CreatedAt ?? now).ToLocalTime();
            DateTimeOffset validityEndTime = createdAt.Add(validityTime).ToLocalTime();
            return new OzMediaItem(
                mediaId,
                OzMediaPathResolver.ToUserMediaApiUrl(mediaId),
                metadata.DisplayFileName,
                mediaFile.Length,
                metadata.ContentType,
                createdAt,
                validityEndTime);
        }

        /// <summary>
        /// Resolves the content file named in metadata, or null when that name is blank, not a bare
        /// file name, or names no existing file.
        /// </summary>
        private static FileInfo? FindPrimaryMediaFile(string dir, OzMediaMetadata metadata)
        {
            if (string.IsNullOrWhiteSpace(metadata.FileName))
            {
                return null;
            }

            // Names with a directory part, such as "sub/content.bin", differ from their own file
            // name and are rejected, so lookups stay inside the directory.
            if (!string.Equals(Path.GetFileName(metadata.FileName), metadata.FileName, StringComparison.Ordinal))
            {
                return null;
            }

            string mediaFilePath = Path.Combine(dir, metadata.FileName);
            if (!File.Exists(mediaFilePath))
            {
                return null;
            }

            return new FileInfo(mediaFilePath);
        }

        /// <summary>
        /// An entry is purged only when its metadata reads successfully and is expired; every other
        /// directory is counted.
        /// </summary>
        private static long GetActiveDirectorySizeOrPurge(string dir, DateTimeOffset now, TimeSpan validityTime)
        {
            if (TryReadMetadata(dir, out var metadata))
            {
                if (metadata != null && metadata.IsExpired(now, validityTime))
                {
                    TryDeleteDirectory(dir);
                    return 0L;
                }
            }

            return SumDirectoryFiles(dir);
        }

        /// <summary>
        /// Sums top-level files only, metadata.json included, so metadata counts toward the quota.
        /// </summary>
        private static long SumDirectoryFiles(string dir)
        {
            long active = 0L;
            try
            {
                foreach (string file in Directory.EnumerateFiles(dir))
                {
                    active += new FileInfo(file).Length;
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // Skip unreadable directories.
            }

            return active;
        }

        /// <summary>
        /// Best-effort delete; I/O and access errors are swallowed so cleanup never hides the
        /// original failure.
        /// </summary>
        private static void TryDeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // Best-effort cleanup.
            }
        }
    }
}
