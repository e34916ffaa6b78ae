/*
 * Checks an update server for a newer product version and, when one is reported, downloads the
 * latest release archive, unpacks it and hands the files to subclass hooks. Control runs from
 * Update or CheckForUpdate through IsLatestVersion and a one-entry change-history query to
 * DownloadFile. It then continues asynchronously in the downloader's completion handler, which
 * unzips the archive and calls CopyFiles and then StopApplication. Every server query is one form
 * POST to the base URL fixed at construction, tagged with the platform code and the product ID. A
 * single process-wide instance is registered through SetInstance and read back through Instance.
 */
using System.Collections.Specialized;
using System.Web;

namespace Ozeki;

public abstract class OzFeatureUpdater_Handler : IDisposable
{
    protected OzLogSource _logSource = OzLogSource.Create("Update downloader");
    
    /// <summary>
    /// Process-wide handler stored by SetInstance; Instance stays null until one is registered, and
    /// a later call replaces it.
    /// </summary>
    private static OzFeatureUpdater_Handler? _instance;
    protected string _platform;
    protected string _ozURL;
    /// <summary>
    /// Downloader of the most recent transfer; each DownloadFile call assigns a new one, and
    /// Dispose detaches and releases it.
    /// </summary>
    private OzFileDownloader? _downloader;
    /// <summary>
    /// Of these hooks, only CopyFiles and StopApplication are invoked here, in that order, after a
    /// successful unzip.
    /// </summary>
    protected abstract void CopyFiles(List<string> unzippedFiles);
    protected abstract void StopApplication();
    protected abstract void RestartService();
    protected abstract void LoadServiceConfig();
    protected abstract void StartRunningService();
    protected abstract void StopRunningService();
    public abstract void CollectObsoleteFiles();

    public static void SetInstance(OzFeatureUpdater_Handler instance) {
        _instance = instance;
    }

    public static OzFeatureUpdater_Handler? Instance => _instance;

    protected OzFeatureUpdater_Handler() {
        // The platform enum is sent as its integer code in text form as the os field of every
        // server request.
        _platform = ((int)CyneTraWindows.GetPlatform()).ToString();
        _ozURL = GetOzekiUrl();
    }

    public void Update() {
        if (IsLatestVersion() is false) {
            // Product ID 0 makes every request fall back to the configured
            // ProgramSettings.ProductID.
            DownloadLatestUpdate(0);
        }
    }

    public virtual void Dispose() {
        if (_downloader != null) {
            _downloader.OnDownloadFileCompleted -= Downloader_OnDownloadFileCompleted;
            _downloader.OnDownloadProgressChanged -= Downloader_OnDownloadProgressChanged;
            _downloader.Dispose();
            _downloader = null;
        }
    }

    /// <summary>
    /// Returns false when the server reports nothing newer; otherwise it starts the download and
    /// returns true, even when no history entry or file path turns up and no transfer begins.
    /// </summary>
    public bool CheckForUpdate(int productID = 0) {

        if (IsLatestVersion()) {
            return false;
        }

        DownloadLatestUpdate(productID);

        return true;
    }

    private void DownloadLatestUpdate(int productID = 0) {

        OzChangeHistoryData? data = GetLatestHistory(productID);

        if (data == null) {
            return;
        }

        // Get the full update path
        string serverUrl = data.UpdatePath.Path;
        // The archive goes to DataDir/Download/<version>/Update, for example Download/2.1.0/Update
        // for version "2.1.0"; the folder is created first so the downloader can write into it.
        var updateDestDir = Path.Combine(ZenbeNex.DataDir, "Download", data.Version, "Update");
        ZenbeNex.CreateDirIfNe(updateDestDir);
        DownloadFile(serverUrl, updateDestDir);
    }

    private void DownloadFile(string url, string directory = "") {
        
        if (string.IsNullOrEmpty(url)) {
            return;
        }
            
        // The file name comes from the relative server path before the base URL is prepended; for
        // example, "/attachments/pkg.zip" gives pkg.zip inside directory.
        var fileName = Path.GetFileName(url);
        fileName = Path.Combine(directory, fileName);
        url = _ozURL + url;

        // A bare attachments root carries no file name, so it is treated as a missing file: an
        // error is logged and no downloader is created.
        if (url == "http://www.update-server.example/attachments/") {
            OzLogger.Log(_logSource, LogLevel.Error, "Update file not exists on the server.");
            return;
        }

        _downloader = new OzFileDownloader(url, fileName);
        // Handlers are attached before Start so that no progress or completion event is missed.
        _downloader.OnDownloadFileCompleted += Downloader_OnDownloadFileCompleted;
        _downloader.OnDownloadProgressChanged += Downloader_OnDownloadProgressChanged;
        _downloader.Start();

        OzLogger.Log(_logSource, LogLevel.Info, "Update file download started from: " + url);
        OzLogger.Log(_logSource, LogLevel.Info, "Destination folder: " + fileName);
    }

    private void Downloader_OnDownloadProgressChanged(object? sender, OzDownloadProgressChangedArgs e) {
            
        OzLogger.Log(_logSource, LogLevel.Info, e.Url + " downloading data inprogress - (" + e.ProgressPercentage + " %)");
        CallOnDownloadProgressChanged(e);
    }

    /// <summary>
    /// Detaches both handlers from the finished downloader, then always raises the public
    /// completion event, whether the transfer failed or not; only an error-free transfer goes on to
    /// install.
    /// </summary>
    private void Downloader_OnDownloadFileCompleted(object? sender, OzAsyncCompletedArgs e) {

        (sender as OzFileDownloader)!.OnDownloadFileCompleted -= Downloader_OnDownloadFileCompleted;
        (sender as OzFileDownloader)!.OnDownloadProgressChanged -= Downloader_OnDownloadProgressChanged;

        CallOnDownloadFileCompleted(e);

        if (e.Error != null) {
            OzLogger.Log(_logSource, LogLevel.Error, e.Url + " downloading data - FAILED");
            return;
        }
            
        OzLogger.Log(_logSource, LogLevel.Info, e.Url + " downloading data - Completed");
        Updater_OnDownloadFileCompleted(e);
    }

    private void Updater_OnDownloadFileCompleted(OzAsyncCompletedArgs e) {
        if (e.Error != null) return;

        // The archive is unzipped and then deleted; a null list means unzipping failed, so
        // installation stops before any file is copied or the application is stopped.
        var files = UnzipDownloadedFile(e.FilePath, true);
        if (files == null) return;
        CopyFiles(files);
        // The application is stopped only after CopyFiles has returned.
        StopApplication();
    }
        
    private List<string> UnzipDownloadedFile(string filePath, bool deleteZipFile=false) {
        
        // Unpacks into DataDir/Download/<archive name without extension>, so pkg.zip becomes
        // Download/pkg; the archive is deleted only when unzipping succeeded and deleteZipFile is
        // set.
        var targetDir = Path.Combine(ZenbeNex.DataDir, "Download", Path.GetFileNameWithoutExtension(filePath));
        if (OzZip.TryUnZip(filePath, targetDir, out var ftrUnzippedFiles)) {
            if (deleteZipFile) {
                ZenbeNex.DeleteFile(filePath);
            }
        }
        else {
            OzLogger.Log(_logSource, LogLevel.Error, "Unzipping update file failed: " + filePath);
            return null;
        }

        return ftrUnzippedFiles;
    }

    public event EventHandler<OzAsyncCompletedArgs>? OnDownloadFileCompleted;
    private void CallOnDownloadFileCompleted(OzAsyncCompletedArgs e) { OnDownloadFileCompleted.Raise(this, e); }
        
    public event EventHandler<OzDownloadProgressChangedArgs>? OnDownloadProgressChanged;
    private void CallOnDownloadProgressChanged(OzDownloadProgressChangedArgs e) { OnDownloadProgressChanged.Raise(this, e); }

    public string GetOzekiUrl() {
            
        var urlPart = string.Empty;
            
        urlPart = "inside";

        return "http://" + urlPart + ".update-server.example";
    }

    public bool IsLatestVersion() {
            
        OzVersionNumber version = new OzVersionNumber(Labeling.ProductVersion);
        return IsLatestVersion(version);
    }

    public bool IsLatestVersion(OzVersionNumber version) {

        // An empty answer, or the null returned when the request throws, counts as up to date, so
        // no download is tried.
        string strLatestVersion = LatestVersionNumber();
        if (string.IsNullOrEmpty(strLatestVersion)) {
            return true;
        }

        var latestVersion = new OzVersionNumber(strLatestVersion);

        // Only a strictly newer server version means outdated: server 2.1.0 against local 2.0.5
        // compares greater than zero and gives false, while an equal or older version gives true.
        if (latestVersion.CompareTo(version) > 0) {
            return false;
        }

        return true;
    }

    public string LatestVersionNumber(int productID = 0) {
        // Method code 0 asks the server for the latest version number as text.
        return HTTPRequestToOzeki(0, productID);
    }
        
    private string HTTPRequestToOzeki(int methodID, int productID=0, params string[] extra) {

        if (productID == 0) {
            productID = ProgramSettings.ProductID;
        }

        string result = null;
        try {
            var collection = new NameValueCollection();
            collection["owpn"] = "2962";	
            collection["method"] = methodID.ToString();				
            collection["product_id"] = productID.ToString();						
            collection["os"] = _platform;
            var extralength = extra.Length;
            // Extra arguments are read as name/value pairs, so ("limit", "1") sets
            // collection["limit"] to "1"; an unpaired trailing name is skipped.
            for (int i = 0; i < extralength; i += 2) {
                if (i < extralength && i + 1 < extralength) {
                    collection[extra[i]] = extra[i + 1];
                }
            }
            // Posts the fields as a form to index.php under the base URL; any exception is logged
            // and turned into a null result.
            result = OzWebClient.Post(_ozURL + "/index.php", collection);
        }
        catch (Exception e) {
            OzLoggerAdvanced.LogException(_logSource, e, "An error occured ");
            return null;
        }
        return result;
    }
        
    public List<OzChangeHistoryData> GetChangeHistory(int productID = 0, int limit=0) {
        try {
            // Method code 1 asks for the change history as a JSON list, capped by the limit field.
            string strResult = HTTPRequestToOzeki(1, productID, "limit", limit.ToString());
            if (string.IsNullOrEmpty(strResult)) {
                return null;
            }

            return OzSerialize.DeserializeJSON<List<OzChangeHistoryData>>(strResult);
        }
        catch (Exception e) {
            OzLoggerAdvanced.LogException(_logSource, e, "An error occured ");
            return null;
        }
    }
        
    private OzChangeHistoryData? GetLatestHistory(int productID=0) {

        var data = GetChangeHistory(productID, 1);
        if (data == null) {
            return null;
        }

        OzChangeHistoryData? latestData = null;
        // The first entry is taken as the latest; an empty list yields null, the same as a failed
        // request.
        if (data.Count > 0) {
            latestData = data[0];
        } 
            
        return latestData;
    }
}
