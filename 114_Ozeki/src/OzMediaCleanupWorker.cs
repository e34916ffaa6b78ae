/*
 * Periodically deletes expired media uploads under the data directory's MediaUploads folder. One
 * shared instance runs a single background loop: Start launches it at most once, and Stop cancels
 * it. Each sweep walks every per-user folder, removing .tmp files older than an hour and item
 * folders that are expired by their metadata or whose owner's validity time cannot be resolved. IO
 * and permission errors are swallowed at several levels, so an unreadable folder or a locked file
 * does not halt the worker. RunSweep takes the directory and the current time as parameters, so a
 * caller can run one sweep directly.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Ozeki;

/// <summary>
/// Background worker that deletes expired file uploads from per-user MediaUploads folders.
/// </summary>
public sealed class OzMediaCleanupWorker
{
    private static readonly OzMediaCleanupWorker S_instance = new();

    private static readonly TimeSpan InitialDelay = TimeSpan.FromMinutes(1);
    private static readonly TimeSpan SweepInterval = TimeSpan.FromMinutes(15);
    private static readonly TimeSpan StaleTempFileAge = TimeSpan.FromHours(1);

    /// <summary>
    /// Guarded by _sync. A non-null _cts means a loop is running.
    /// </summary>
    CancellationTokenSource? _cts;
    Task? _loopTask;
    readonly object _sync = new();

    public static OzMediaCleanupWorker Instance => S_instance;

    /// <summary>
    /// Calls made while a loop is running are ignored. After Stop, Start creates a fresh token
    /// source and a new loop.
    /// </summary>
    public void Start()
    {
        lock (_sync)
        {
            if (_cts != null)
            {
                return;
            }

            _cts = new CancellationTokenSource();
            CancellationToken token = _cts.Token;
            _loopTask = Task.Run(() => RunLoopAsync(token), token);
        }
    }

    /// <summary>
    /// Stop clears the fields under the lock but cancels outside it, and it does not wait for the
    /// loop. A sweep in progress ends at its next cancellation check.
    /// </summary>
    public void Stop()
    {
        CancellationTokenSource? cts;
        lock (_sync)
        {
            cts = _cts;
            _cts = null;
            _loopTask = null;
        }

        if (cts == null)
        {
            return;
        }

        cts.Cancel();
        cts.Dispose();
    }

    /// <summary>
    /// The first sweep runs one minute after Start, and later sweeps run every 15 minutes.
    /// Cancellation during the delay or the timer wait exits through the catch below.
    /// </summary>
    private async Task RunLoopAsync(CancellationToken cancellationToken)
    {
        try
        {
            await Task.Delay(InitialDelay, cancellationToken).ConfigureAwait(false);
            RunSweepSafe(cancellationToken);

            using PeriodicTimer timer = new(SweepInterval);
            while (await timer.WaitForNextTickAsync(cancellationToken).ConfigureAwait(false))
            {
                RunSweepSafe(cancellationToken);
            }
        }
        catch (OperationCanceledException)
        {
            // Normal shutdown path.
        }
    }

    /// <summary>
    /// Cancellation is rethrown so the loop ends. An IO or permission error only ends the current
    /// sweep, and the loop tries again at the next tick.
    /// </summary>
    private static void RunSweepSafe(CancellationToken cancellationToken)
    {
        try
        {
            RunSweep(ZenbeNex.DataDir, DateTimeOffset.Now, cancellationToken);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Best-effort cleanup; never crash the host process.
        }
    }

    /// <summary>
    /// Does nothing when dataDir is blank or the MediaUploads folder is missing. Cancellation is
    /// checked between user folders.
    /// </summary>
    public static void RunSweep(string dataDir, DateTimeOffset now, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(dataDir))
        {
            return;
        }

        string uploadsRoot = OzMediaPathResolver.GetMediaUploadsRoot(dataDir);
        if (!Directory.Exists(uploadsRoot))
        {
            return;
        }

        foreach (string userMediaDir in EnumerateDirectoriesSafe(uploadsRoot))
        {
            cancellationToken.ThrowIfCancellationRequested();
            SweepUserMediaDirectory(userMediaDir, now, cancellationToken);
        }
    }

    private static void SweepUserMediaDirectory(string mediaRoot, DateTimeOffset now, CancellationToken cancellationToken)
    {
        // Stale temp files are handled first. Then each direct subfolder is treated as one upload
        // item.
        PurgeStaleTempFiles(mediaRoot, now, cancellationToken);

        foreach (string itemDir in EnumerateDirectoriesSafe(mediaRoot))
        {
            cancellationToken.ThrowIfCancellationRequested();
            PurgeIfExpired(itemDir, now);
        }
    }

    private static void PurgeStaleTempFiles(string mediaRoot, DateTimeOffset now, CancellationToken cancellationToken)
    {
        // Example: with now at 12:00 UTC, .tmp files last written before 11:00 UTC are deleted.
        // The cutoff is in UTC to match LastWriteTimeUtc.
        DateTime cutoffUtc = now.UtcDateTime.Subtract(StaleTempFileAge);

        foreach (string tempPath in EnumerateFilesSafe(mediaRoot, "*.tmp"))
        {
            cancellationToken.ThrowIfCancellationRequested();
            TryDeleteIfOlderThan(tempPath, cutoffUtc);
        }
    }

    private static void PurgeIfExpired(string itemDir, DateTimeOffset now)
    {
        // Folders without readable metadata are left untouched.
        if (!OzMediaStorageService.TryReadMetadata(itemDir, out Ozeki.HttpApiV2.Models.OzMediaMetadata? metadata) || metadata == null)
        {
            return;
        }

        if (!OzMediaStorageService.TryResolveOwnerValidityTime(metadata.OwnerConnectionId, out TimeSpan userValidityTime))
        {
            // An owner whose validity time cannot be resolved causes deletion regardless of the
            // item's age.
            OzMediaStorageService.TryDeleteDirectory(itemDir);
            return;
        }

        if (metadata.IsExpired(now, userValidityTime))
        {
            OzMediaStorageService.TryDeleteDirectory(itemDir);
        }
    }

    private static void TryDeleteIfOlderThan(string filePath, DateTime cutoffUtc)
    {
        try
        {
            FileInfo info = new(filePath);
            // Exists is checked because the file may have been removed since it was listed.
            if (info.Exists && info.LastWriteTimeUtc < cutoffUtc)
            {
                info.Delete();
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Best-effort delete.
        }
    }

    /// <summary>
    /// Lists only the immediate subdirectories. An error gives an empty array, so the caller simply
    /// skips that level.
    /// </summary>
    private static string[] EnumerateDirectoriesSafe(string path)
    {
        try
        {
            return Directory.GetDirectories(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return Array.Empty<string>();
        }
    }

    private static string[] EnumerateFilesSafe(string path, string searchPattern)
    {
        try
        {
            return Directory.GetFiles(path, searchPattern);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return Array.Empty<string>();
        }
    }
}
