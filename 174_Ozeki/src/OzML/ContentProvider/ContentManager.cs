/*
 * Caches content fetched from URLs as files in a dynamic storage folder and serves named files
 * from a static folder. A request first joins any download already running for the same URL.
 * Otherwise it uses the cached file unless that file is missing or expired, and failing that it
 * starts an asynchronous download. The download's callbacks are collected in a PendingDownload and
 * run once the file is written and its expiry is set from the Cache-Control headers. An hourly
 * timer shares the download list and metadata store: it drops expired metadata and deletes
 * unreferenced files in the dynamic folder.
 */
using System.ComponentModel.Composition;
using System.IO;
using Ozeki.Common;
using System.Net;
using System.Timers;

namespace Ozeki.OzML.ContentProvider;

[Export(typeof(IContentManager))]
class ContentManager : IContentManager
{
    /// <summary>
    /// Lock that serialises GetContentFromUrl, so two callers asking for the same URL cannot both
    /// start a download.
    /// </summary>
    private object _sync;
    /// <summary>
    /// Assigned by the constructor, so it is null until one instance has been built.
    /// </summary>
    public static string DynamicContentDir;
    public static string StaticContentDir;
    /// <summary>
    /// Fallback lifetime in seconds when the response gives no max-age: 24 * 60 * 60 = 86400, one
    /// day.
    /// </summary>
    private const int _dynamicDefaultExpireTime = 24 * 60 * 60;
    private OzLogSource _logger;
    /// <summary>
    /// Downloads still in flight. A URL found here gets an extra callback instead of a second
    /// download, and the cleanup timer leaves these target files alone.
    /// </summary>
    private ConcurrentList<PendingDownload> currentDownloads = new ConcurrentList<PendingDownload>();
    private ContentMetaDataStore _metaDataStore;

    public ContentManager()
    {
        _sync = new object();
        _logger = OzFeaturePBX.Instance.LogSource;

        string rootContentDir = Path.Combine(ZenbeNex.DataDir, "AppData", "PBX", "ContentStorage");
        CreateDir(rootContentDir);

        StaticContentDir = Path.Combine(rootContentDir, "Static");
        CreateDir(StaticContentDir);

        DynamicContentDir = Path.Combine(rootContentDir, "Dynamic");
        CreateDir(DynamicContentDir);

        _metaDataStore = ContentMetaDataStore.Instance;

        // Fires every 3,600,000 ms on a thread-pool thread, without taking _sync.
        storageCleanupTimer = new System.Timers.Timer(1 * 60 * 60 * 1000); // 1 hour
        storageCleanupTimer.Elapsed += (sender, e) => 
        {
            int foundOrphaned = 0;
            int deletedOrphaned = 0;
            int deletedExpired = 0;
            List<string> currentFiles = new List<string>();
            // First pass removes expired entries from the store. The remaining entries give the
            // file paths that must be kept.
            foreach (var metaData in _metaDataStore.Select().Query())
            {
                if (metaData.FileExpired())
                {
                    _metaDataStore.Remove(metaData);
                    deletedExpired++;
                }
                else
                {
                    currentFiles.Add(metaData.GetFullPath());
                }
            }

            // Second pass deletes every file in the dynamic folder that is neither kept nor the
            // target of a running download. A failed delete is ignored, and since the file stays,
            // the next tick tries it again.
            string[] allFiles = Directory.GetFiles(DynamicContentDir);
            foreach (var file in allFiles)
            {
                if (!currentFiles.Contains(file) && currentDownloads.All(d => d.ContentFile.GetFullPath() != file))
                {
                    try
                    {
                        foundOrphaned++;
                        File.Delete(file);
                        deletedOrphaned++;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        };
        storageCleanupTimer.Start();
        // 10,000,000 bytes. A value of zero or less turns off both size checks in DownloadFile.
        _urlContentLimit = 10000000; // 10 MB
    }

    private void CreateDir(string dir)
    {
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }
    }

    /// <summary>
    /// Returns Downloading when a download is started or already running, or CachedContent after
    /// invoking the callback synchronously with the cached metadata. Otherwise it returns whatever
    /// DownloadFile reports, such as FileTooLarge or DownloadFailed.
    /// </summary>
    public UrlContentResult GetContentFromUrl(string contentUrl, Action<ContentFileMetaData> completedAction)
    {
        lock (_sync)
        {
            var pending = currentDownloads.FirstOrDefault(m => m.ContentFile.Url == contentUrl);
            if (pending != null)
            {
                pending.AddAction(completedAction);
                return UrlContentResult.Downloading;
            }

            ContentFileMetaData metaData = _metaDataStore.Get(contentUrl);

            // Metadata whose file has vanished is dropped so the new download can register fresh
            // metadata.
            if (metaData == null || !metaData.FileExists())
            {
                if (metaData != null)
                {
                    _metaDataStore.Remove(metaData);
                }
                return DownloadFile(contentUrl, completedAction);
            }

            if (metaData.FileExpired())
            {
                // After the removal, the recursive call finds no metadata and goes to
                // DownloadFile. C# locks are reentrant, so entering _sync again on the same thread
                // does not block.
                _metaDataStore.Remove(metaData.Url, true);
                return GetContentFromUrl(contentUrl, completedAction);
            }

            CallCompletedHandlers(new List<Action<ContentFileMetaData>> { completedAction }, metaData);
            return UrlContentResult.CachedContent;
        }
    }

    /// <summary>
    /// Opens a file under the static folder for reading and returns null if it cannot be opened.
    /// The caller owns the returned stream.
    /// </summary>
    public FileStream? GetLocalContent(string file)
    {
        return OpenFile(Path.Combine(StaticContentDir, file));
    }

    private int _urlContentLimit;
    private System.Timers.Timer storageCleanupTimer;
    public int UrlContentLimit { get { return _urlContentLimit; } }

    /// <summary>
    /// Every open failure is reported as null instead of an exception.
    /// </summary>
    private FileStream? OpenFile(string file)
    {
        try
        {
            return File.OpenRead(file);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Size is checked twice: against Content-Length before the download, then against the bytes
    /// received during it. A server that sends no length reads as 0 and passes the first check, so
    /// only the second check limits it. If anything throws before the download starts, the result
    /// is DownloadFailed and completedAction is never invoked.
    /// </summary>
    private UrlContentResult DownloadFile(string contentUrl, Action<ContentFileMetaData> completedAction)
    {
        WebClient client = new WebClient();
        PendingDownload pendingDownload = null;
        try
        {
            long contentLength = GetUrlContentLength(contentUrl);

            if (_urlContentLimit > 0 && contentLength > _urlContentLimit)
            {
                return UrlContentResult.FileTooLarge;
            }

            ContentFileMetaData filePath = new ContentFileMetaData(contentUrl);
            // Any leftover file at the target path is removed first, so the download writes a
            // fresh copy.
            if (File.Exists(filePath.GetFullPath()))
            {
                File.Delete(filePath.GetFullPath());
            }

            client.DownloadFileCompleted += DownloadFileCompleted;
            client.DownloadProgressChanged += (sender, e) =>
            {
                // Going over the limit mid-transfer cancels the download. DownloadFileCompleted
                // then sees Cancelled and passes null to the callbacks.
                if (_urlContentLimit > 0 && e.BytesReceived > _urlContentLimit)
                {
                    client.CancelAsync();
                }
            };
            pendingDownload = new PendingDownload(filePath);
            pendingDownload.AddAction(completedAction);
            // The PendingDownload travels as the async user state, which is how the completion
            // handler finds its callbacks and metadata.
            client.DownloadFileAsync(new Uri(contentUrl), filePath.GetFullPath(), pendingDownload);
            // This is added while GetContentFromUrl still holds _sync, so a later request for the
            // same URL joins this download.
            currentDownloads.Add(pendingDownload);

            return UrlContentResult.Downloading;
        }
        catch (Exception)
        {
            return UrlContentResult.DownloadFailed;
        }
    }

    /// <summary>
    /// Opens and closes the URL only to read its response headers. A missing Content-Length header
    /// converts to 0.
    /// </summary>
    private long GetUrlContentLength(string contentUrl)
    {
        WebClient client = new WebClient();
        client.OpenRead(contentUrl).Dispose();
        return Convert.ToInt64(client.ResponseHeaders["Content-Length"]);
    }

    /// <summary>
    /// The pending entry is removed first, so later requests consult the metadata store instead of
    /// joining a finished download.
    /// </summary>
    private void DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
    {
        var pedingDownload = (PendingDownload)e.UserState;
        currentDownloads.TryRemove(pedingDownload);
        ContentFileMetaData metaData = pedingDownload.ContentFile;

        // On cancel or error, every waiting callback receives null and no metadata is stored. The
        // partial file is left for the cleanup timer, which deletes it as unreferenced.
        if (e.Cancelled || e.Error != null)
        {
            CallCompletedHandlers(pedingDownload.GetCompletedActions(), null);
            return;
        }


        SetCacheParams(metaData, ((WebClient)sender).ResponseHeaders);

        _metaDataStore.Add(metaData);
        CallCompletedHandlers(pedingDownload.GetCompletedActions(), metaData);
    }

    private void CallCompletedHandlers(List<Action<ContentFileMetaData>> actions, ContentFileMetaData contentFile)
    {
        foreach (var action in actions)
        {
            action.Invoke(contentFile);
        }
    }

    /// <summary>
    /// Sets ExpireAt from Cache-Control: no-cache or no-store gives the current time, max-age=N
    /// gives now plus N seconds, and anything else gives one day. For example, "max-age=3600"
    /// splits into ["max-age", "3600"], which puts ExpireAt one hour ahead. A value that does not
    /// parse leaves maxAge at 0, because TryParse writes 0 on failure.
    /// </summary>
    private void SetCacheParams(ContentFileMetaData metaData, WebHeaderCollection responseHeaders)
    {
        int maxAge = _dynamicDefaultExpireTime;
        bool noCache = false;

        var cacheControlHeaders = responseHeaders.GetValues("Cache-Control");
        if (cacheControlHeaders != null)
        {
            foreach (var controlTag in cacheControlHeaders)
            {
                if (controlTag.ToLowerInvariant() == "no-cache" || controlTag.ToLowerInvariant() == "no-store")
                {
                    noCache = true;
                }
                else if (controlTag.ToLowerInvariant().StartsWith("max-age"))
                {
                    var splitted = controlTag.ToLowerInvariant().Split('=');
                    if (splitted.Length == 2)
                    {
                        int.TryParse(splitted[1], out maxAge);
                    }
                }
            }
        }

        metaData.ExpireAt = noCache ? DateTime.Now : DateTime.Now.Add(TimeSpan.FromSeconds(maxAge));
    }
}

/// <summary>
/// Holds the callbacks of every request waiting on one download, together with the metadata of the
/// file being written.
/// </summary>
public class PendingDownload
{
    private ConcurrentList<Action<ContentFileMetaData>> completedActions = new ConcurrentList<Action<ContentFileMetaData>>();

    public PendingDownload(ContentFileMetaData contentFile)
    {
        ContentFile = contentFile;
    }

    /// <summary>
    /// Returns a copy, so the caller iterates a snapshot that later AddAction calls cannot change.
    /// </summary>
    public List<Action<ContentFileMetaData>> GetCompletedActions()
    {
        return completedActions.ToList();
    }

    public ContentFileMetaData ContentFile { get; private set; }

    public void AddAction(Action<ContentFileMetaData> completedAction)
    {
        completedActions.Add(completedAction);
    }
}
