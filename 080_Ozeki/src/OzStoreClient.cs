namespace Ozeki
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Runtime.Serialization;

    using IO = System.IO;

    /// <summary>
    /// Of the members in this class, the additional certificates (as Base64 strings), IsTestStore,
    /// the enabled and source values, PublicIP, Registered and InstallDate are marked for data
    /// contract serialization.
    /// </summary>
    [DataContract(Name = "OzStoreClient", Namespace = "Ozeki")]
    public class OzStoreClient : OzStore, IOzTabpageProvider, IOzConfigProvider, IOzLogSource
    {
        #region Additional certificates
        /// <summary>
        /// Decoded form of the additional certificates; null means it must be rebuilt from the byte
        /// list on the next read.
        /// </summary>
        X509Certificate2Collection _additionalCertificates;
        /// <summary>
        /// The getter builds the collection lazily from the stored raw bytes and keeps it. The
        /// setter replaces both forms at once, so the serialized Base64 list always matches what
        /// was last assigned.
        /// </summary>
        public X509Certificate2Collection AdditionalCertificates
        {
            get
            {
                if (_additionalCertificates != null)
                {
                    return _additionalCertificates;
                }
                else
                {
                    // Each stored byte array is imported into a new X509Certificate2 in list
                    // order.
                    _additionalCertificates = new X509Certificate2Collection();
                    foreach (byte[] bytesCert in _additionalCertificatesAsBytes)
                    {
                        X509Certificate2 cert = new X509Certificate2();
                        cert.Import(bytesCert);
                        _additionalCertificates.Add(cert);
                    }
                    return _additionalCertificates;
                }
            }
            set
            {
                _additionalCertificates = value;
                // The byte list is replaced before anything is copied, so a null assignment leaves
                // it empty and serialization then writes an empty list.
                _additionalCertificatesAsBytes = new List<byte[]>();

                if (value == null)
                {
                    return;
                }

                var list = _additionalCertificates.GetEnumerator();
                while (list.MoveNext())
                {
                    // GetRawCertData gives the encoded certificate only, so no private key
                    // material is kept in the byte list.
                    byte[] myDeserialized = list.Current.GetRawCertData();
                    _additionalCertificatesAsBytes.Add(myDeserialized);
                }
            }
        }

        
        /// <summary>
        /// Raw certificate bytes; this list, not the decoded collection, is what gets serialized.
        /// </summary>
        List<byte[]> _additionalCertificatesAsBytes;

        /// <summary>
        /// Private serialization surface for the certificates. Reading returns one Base64 string
        /// per stored byte array, or an empty list when nothing is stored. Writing clears the
        /// decoded cache so that the next AdditionalCertificates read imports the new bytes; a null
        /// value clears that cache but leaves the previous byte list as it was.
        /// </summary>
        [DataMember]
        List<string> additionalCertificatesBytesB64
        {
            get
            {
                List<string> res = new List<string>();

                if (_additionalCertificatesAsBytes == null)
                {
                    return res;
                }

                foreach (var bytes in _additionalCertificatesAsBytes)
                {
                    string serialized = Convert.ToBase64String(bytes);
                    res.Add(serialized);
                }

                return res;
            }
            set
            {
                // Cleared first so the lazy getter re-imports from the bytes set below.
                _additionalCertificates = null;
                if(value == null)
                {
                    return;
                }

                _additionalCertificatesAsBytes = new List<byte[]>();
                foreach (var str in value)
                {
                    byte[] myDeserialized = Convert.FromBase64String(str);
                    _additionalCertificatesAsBytes.Add(myDeserialized);
                }
            }
        }
        #endregion
        #region Attachment
        #region Download Attachment

        /// <summary>
        /// Every asynchronous request in this class calls Download on this provider, so
        /// AttachDownloadProvider must run before any of them.
        /// </summary>
        IOzDownloadProvider _downloadProvider;

        /// <summary>
        /// Subscribes the three handlers that send provider events to this client's processing
        /// methods.
        /// </summary>
        public void AttachDownloadProvider(IOzDownloadProvider downloadProvider)
        {
            _downloadProvider = downloadProvider;
            downloadProvider.OnDownloadComplete += DownloadProvider_OnDownloaded;
            downloadProvider.OnDownloadFailed += DownloadProvider_OnDownloadFailed;
            downloadProvider.OnDownloadStarted += DownloadProvider_OnDownloadStarted;
        }

        /// <summary>
        /// Does nothing when no provider is attached; otherwise it removes the same three handlers
        /// and forgets the provider.
        /// </summary>
        public void DetachDownloadProvider()
        {
            if (_downloadProvider == null)
            {
                return;
            }

            _downloadProvider.OnDownloadComplete -= DownloadProvider_OnDownloaded;
            _downloadProvider.OnDownloadFailed -= DownloadProvider_OnDownloadFailed;
            _downloadProvider.OnDownloadStarted -= DownloadProvider_OnDownloadStarted;

            _downloadProvider = null;
        }

        void DownloadProvider_OnDownloadStarted(object sender, OzEventArgs<OzDownloadItem> e)
        {
            // The provider can serve several clients, so items whose CallerID is not this client's
            // ID are ignored.
            if (e.Item.CallerID != ID)
            {
                return;
            }

            ProcessItemDownloadStarted(e.Item);
        }

        void DownloadProvider_OnDownloaded(object sender, OzEventArgs<OzDownloadItem> e)
        {
            if (e.Item.CallerID != ID)
            {
                return;
            }

            ProcessItemDownloaded(e.Item);
        }

        /// <summary>
        /// The failure event also carries a string, which is not used here;
        /// ProcessItemDownloadFailed builds its own message from the URL.
        /// </summary>
        void DownloadProvider_OnDownloadFailed(object sender, OzEventArgs<OzDownloadItem, string> e)
        {
            if (e.Item1.CallerID != ID)
            {
                return;
            }

            ProcessItemDownloadFailed(e.Item1);
        }

        #region InstallPageDownloading

        /// <summary>
        /// CallerDataID for asynchronous install page (description) downloads;
        /// ProcessItemDownloaded matches on it.
        /// </summary>
        const string DownloadDataID_InstallUrl = "InstallUrl";

        /// <summary>
        /// CallerData keys that carry the install page URL and version from the request to the
        /// handler that rewrites the page.
        /// </summary>
        public const string CALLER_DATA_INSTALL_PAGE_URL = "InstallPageURL";

        public const string CALLER_DATA_VERSION = "Version";

        /// <summary>
        /// Queues an asynchronous download of a product's install page. It does nothing if the page
        /// is already cached under the product's name-plus-version folder or if the product has no
        /// install page URL. The URL, version and name-plus-version are stored in CallerData
        /// because the completion handler receives only the download item.
        /// </summary>
        private void DownloadProductDescription(OzProductInfoOnStoreServer product)
        {
            string cachedInstallPage;
            // The out value is the cache file path, not the page text; only the existence result
            // is used here.
            bool existsInCache = OzStoreClient.existsInCache(OzStoreClient.htmlInstallPageCachePath(CyneTraStrings.ToFileName(product.NamePlusVersion)), out cachedInstallPage);
            if(existsInCache)
            {
                return;
            }

            string InstallPageURL = product.InstallPageURL;
            if(string.IsNullOrEmpty(InstallPageURL))
            {
                return;
            }

            // The flag is appended with '&', so the install page URL is expected to already
            // contain a query string.
            string url = InstallPageURL + "&contentOnly=true";
            OzDownloadItem downloadItem = new OzDownloadItem();
            downloadItem.Url = url;
            downloadItem.CallerID = ID;
            downloadItem.CallerDataID = DownloadDataID_InstallUrl;
            downloadItem.CallerData.TryAdd(CALLER_DATA_INSTALL_PAGE_URL, product.InstallPageURL);
            downloadItem.CallerData.TryAdd(CALLER_DATA_VERSION, product.Version);
            downloadItem.CallerData.TryAdd(CALLER_DATA_NAME_PLUS_VERSION, product.NamePlusVersion);

            // Returns at once; the response comes back through DownloadProvider_OnDownloaded and
            // ProcessItemDownloaded.
            _downloadProvider.Download(downloadItem);
        }

        /// <summary>
        /// Handler for the asynchronous install page download. When the response is empty or lacks
        /// the start marker, the item is dropped here; otherwise the values saved in CallerData are
        /// read back and the page is processed and cached.
        /// </summary>
        void processDownloadedProductDescriptionItem(OzDownloadItem downloadItem)
        {
            string productInfoStart = "<!-- Product info start -->";

            int i = -1;
            if (!string.IsNullOrEmpty(downloadItem.ResponseString))
            {
                 i = downloadItem.ResponseString.IndexOf(productInfoStart);
            }

            if (i == -1)
            {
                var msg = "Invalid content received from " + Url + ". " +
                    "It does not start with a product info header.";

                return;
            }

            // TryGetValue leaves a value null when its key is missing; all three keys are set by
            // DownloadProductDescription.
            string InstallPageURL, Version, NamePlusVersion;
            downloadItem.CallerData.TryGetValue(CALLER_DATA_INSTALL_PAGE_URL, out InstallPageURL);
            downloadItem.CallerData.TryGetValue(CALLER_DATA_VERSION, out Version);
            downloadItem.CallerData.TryGetValue(CALLER_DATA_NAME_PLUS_VERSION, out NamePlusVersion);

            processDownloadedProductDescription(downloadItem.ResponseString, InstallPageURL, Version, NamePlusVersion);
        }

        /// <summary>
        /// Same pipeline as the synchronous path: cut the marked section, prefix attachment links
        /// with the server address, replace the install button block, put in the real version and
        /// write the result to the cache.
        /// </summary>
        void processDownloadedProductDescription(string ResponseString, string InstallPageURL, string Version, string NamePlusVersion)
        {
            string installPage;
            bool processed = processDownloadedHtmlInstallPageFromServer(ResponseString, out installPage);
            if (!processed)
            {
                return;
            }

            // Removing the path and query from the install page URL leaves scheme, host and port;
            // this is the same result getServerUrl computes.
            var serverUrl = InstallPageURL.Replace(new Uri(InstallPageURL).PathAndQuery, "");
            installPage = updateAttachmentLinks(serverUrl, installPage);

            installPage = updateInstallButton(installPage);
            installPage = updateVersion(installPage, Version);

            saveToCache(OzStoreClient.htmlInstallPageCachePath(CyneTraStrings.ToFileName(NamePlusVersion)), installPage);
        }
        #endregion InstallPageDownloading
        #endregion
        #endregion

        #region DownloadFromCache
        /// <summary>
        /// Makes sure a cached install page exists for the product, fetching it synchronously if
        /// needed. Returns true when the page was already cached or was fetched, rewritten and
        /// saved, and false when the server fetch failed.
        /// </summary>
        static bool DownloadHtmlInstallPageIfNeeded(OzProduct product)
        {
            string cachedInstallPage;
            bool existsInCache = OzStoreClient.existsInCache(product, out cachedInstallPage);
            if (existsInCache)
            {
                return true;
            }

            string installPage;
            bool fromServer = downloadHtmlInstallPageFromServer(product, out installPage);
            if (!fromServer)
            {
                return false;
            }

            installPage = updateAttachmentLinks(product, installPage);
            installPage = updateInstallButton(installPage);
            installPage = updateVersion(installPage, product.ProductHeader.Version);

            saveToCache(product, installPage);

            return true;
        }

        /// <summary>
        /// Returns the install page text, from the cache when present, otherwise fetched
        /// synchronously, rewritten and cached. On failure it returns false and installPage holds
        /// an error message that can be shown instead of the page.
        /// </summary>
        public static bool DownloadHtmlInstallPage(OzProductInfoOnStoreServer productInfo, out string installPage)
        {
            bool fromCache = OzStoreClient.DownloadFromCache(productInfo, out installPage);
            if (fromCache)
            {
                return true;
            }

            bool fromServer = downloadHtmlInstallPageFromServer(productInfo, out installPage);
            if (!fromServer)
            {
                return false;
            }

            installPage = updateAttachmentLinks(productInfo, installPage);
            installPage = updateInstallButton(installPage);
            installPage = updateVersion(installPage, productInfo.Version);

            saveToCache(productInfo, installPage);

            return true;
        }

        /// <summary>
        /// Same as the overload above, but reads the name, URL and version from the product's
        /// header.
        /// </summary>
        public static bool DownloadHtmlInstallPage(OzProduct product, out string installPage)
        {
            bool fromCache = OzStoreClient.DownloadFromCache(product, out installPage);
            if (fromCache)
            {
                return true;
            }

            bool fromServer = downloadHtmlInstallPageFromServer(product, out installPage);
            if (!fromServer)
            {
                return false;
            }
            
            installPage = updateAttachmentLinks(product, installPage);
            installPage = updateInstallButton(installPage);
            installPage = updateVersion(installPage, product.ProductHeader.Version);

            saveToCache(product, installPage);

            return true;
        }

        static bool downloadHtmlInstallPageFromServer(OzProductInfoOnStoreServer productInfo, out string installPage)
        {
            return downloadHtmlInstallPageFromServer(productInfo.NamePlusVersion, productInfo.InstallPageURL, out installPage);
        }

        static bool downloadHtmlInstallPageFromServer(OzProduct product, out string installPage)
        {
            return downloadHtmlInstallPageFromServer(product.ProductHeader.NamePlusVersion, product.ProductHeader.InstallPageURL, out installPage);
        }

        /// <summary>
        /// Blocking HTTP GET of the install page. Both failure cases put a readable error message
        /// in installPage and return false; on success only the marked section is returned.
        /// </summary>
        static bool downloadHtmlInstallPageFromServer(string namePlusVersion, string installPageUrl, out string installPage)
        {
            string InstallPageURL = installPageUrl;
            if (string.IsNullOrEmpty(InstallPageURL))
            {
                installPage = "Cannot display product information. This product does not have an install page URL. " + namePlusVersion + ".";
                return false;
            }

            string url = InstallPageURL + "&contentOnly=true";

            string response;
            string errorMessage;
            bool ok = OzHttpClient.HttpGET(url, out response, out errorMessage);
            if (!ok)
            {
                installPage = "Cannot download product information for " + namePlusVersion + " from " + url + ". " + errorMessage;
                return false;
            }

            return processDownloadedHtmlInstallPageFromServer(response, out installPage);
        }

        /// <summary>
        /// Returns the text between the product info start and end markers, excluding both markers.
        /// For example "x&lt;!-- Product info start --&gt;ABC&lt;!-- Product info end --&gt;y"
        /// gives "ABC". A response with no start marker yields false and an error message.
        /// </summary>
        static bool processDownloadedHtmlInstallPageFromServer(string response, out string installPage)
        {
            string productInfoStart = "<!-- Product info start -->";
            string productInfoEnd = "<!-- Product info end -->";

            int i = response.IndexOf(productInfoStart);
            if (i == -1)
            {
                installPage = "Invalid content. It does not start with &lt;div id='Product info'&gt;";
                return false;
            }

            // Drops everything up to and including the start marker, so the end marker search
            // below works on the remaining text.
            response = response.Substring(i+productInfoStart.Length);

            int j = response.IndexOf(productInfoEnd);
            response = response.Substring(0, j);

            installPage = response;
            return true;
        }

        static string updateAttachmentLinks(OzProductInfoOnStoreServer productInfo, string downloaded)
        {
            var serverUrl = getServerUrl(productInfo);
            return updateAttachmentLinks(serverUrl, downloaded);
        }

        static string updateAttachmentLinks(OzProduct product, string downloaded)
        {
            var serverUrl = getServerUrl(product);
            return updateAttachmentLinks(serverUrl, downloaded);
        }

        /// <summary>
        /// The pattern has no regex metacharacters, so every literal "/attachments/" gets the
        /// server address in front; for example src="/attachments/a.png" becomes
        /// src="&lt;server&gt;/attachments/a.png".
        /// </summary>
        static string updateAttachmentLinks(string serverUrl, string downloaded)
        {
            return Regex.Replace(downloaded, "/attachments/", serverUrl + "/attachments/");
        }

        static string getServerUrl(OzProductInfoOnStoreServer productInfo)
        {
            return getServerUrl(productInfo.InstallPageURL);
        }

        static string getServerUrl(OzProduct product)
        {
            return getServerUrl(product.ProductHeader.InstallPageURL);
        }

        /// <summary>
        /// Removes the URL's path and query from the string, leaving the scheme and authority part.
        /// The Uri constructor throws UriFormatException when the string is not an absolute URI.
        /// </summary>
        private static string getServerUrl(string installPageUrl)
        {
            var serverUrl = installPageUrl;
            Uri uri = new Uri(installPageUrl);
            serverUrl = installPageUrl.Replace(uri.PathAndQuery, "");
            return serverUrl;
        }


        /// <summary>
        /// Replaces everything from the install button start marker up to the end marker with the
        /// placeholder INSTALLBUTTON; the start marker is removed but the end marker stays. For
        /// example "a&lt;!-- Install button start --&gt;B&lt;!-- Install button end --&gt;c"
        /// becomes "aINSTALLBUTTON&lt;!-- Install button end --&gt;c". Without a start marker the
        /// text is returned unchanged.
        /// </summary>
        static string updateInstallButton(string response)
        {
            string InstallButtonStart = "<!-- Install button start -->";
            string InstallButtonEnd = "<!-- Install button end -->";

            int j = response.IndexOf(InstallButtonStart);
            if (j == -1)
            {
                return response;
            }

            var txt1 = response.Substring(0, j);

            int k = response.IndexOf(InstallButtonEnd);
            var txt2 = response.Substring(k);

            response = txt1 + "INSTALLBUTTON" + txt2;
            return response;
        }

        /// <summary>
        /// Every occurrence of the placeholder version "1.0.0" in the page becomes the real
        /// version, for example "Version 1.0.0" turns into "Version 2.3.1" when versionNumber is
        /// "2.3.1".
        /// </summary>
        static string updateVersion(string response, string versionNumber)
        {
            string dummyVersionNumber = "1.0.0";
            return response.Replace(dummyVersionNumber, versionNumber);
        }

        /// <summary>
        /// Reads the cached install page; when the file is missing it returns false and an empty
        /// string.
        /// </summary>
        public static bool DownloadFromCache(OzProductInfoOnStoreServer productInfo, out string installPageCached)
        {
            string path;
            bool ok = OzStoreClient.existsInCache(productInfo, out path);
            if (!ok)
            {
                installPageCached = "";
                return false;
            }

            installPageCached = ZenbeNex.ReadFile(path);
            return true;
        }

        public static bool DownloadFromCache(OzProduct product, out string installPageCached)
        {
            string path;
            bool ok = OzStoreClient.existsInCache(product, out path);
            if (!ok)
            {
                installPageCached = "";
                return false;
            }

            installPageCached = ZenbeNex.ReadFile(path);
            return true;
        }

        static bool existsInCache(OzProductInfoOnStoreServer productInfo, out string cachedInstallPage)
        {
            return OzStoreClient.existsInCache( OzStoreClient.htmlInstallPageCachePath(productInfo), out cachedInstallPage);
        }

        static bool existsInCache(OzProduct product, out string cachedInstallPage)
        {
            return OzStoreClient.existsInCache( OzStoreClient.htmlInstallPageCachePath(product), out cachedInstallPage);
        }

        /// <summary>
        /// The out value is always set to the full path of installpage.html in the given folder,
        /// even when the file does not exist; the return value tells whether it exists.
        /// </summary>
        static bool existsInCache(string path, out string cachedInstallPage)
        {
            cachedInstallPage = IO.Path.Combine(path, "installpage.html");

            bool cacheExists = IO.File.Exists(cachedInstallPage);
            if (!cacheExists)
            {
                return false;
            }

            return true;
        }

        static void saveToCache(OzProductInfoOnStoreServer productInfo, string installPage)
        {
            OzStoreClient.saveToCache(OzStoreClient.htmlInstallPageCachePath(productInfo), installPage);
        }

        static void saveToCache(OzProduct product, string installPage)
        {
            OzStoreClient.saveToCache(OzStoreClient.htmlInstallPageCachePath(product), installPage);
        }

        /// <summary>
        /// Creates the product folder first; if CreateDirIfNe reports failure, nothing is written.
        /// </summary>
        static void saveToCache(string path, string installPage)
        {
            string cachedInstallPage = IO.Path.Combine(path, "installpage.html");
            if (!ZenbeNex.CreateDirIfNe(path))
            {
                return;
            }

            ZenbeNex.WriteFile(cachedInstallPage, installPage);
        }

        /// <summary>
        /// Both product overloads resolve to DataDir/Web/WWWRoot/Installer/&lt;name-plus-version as
        /// file name&gt;; the server-info overload converts the name with
        /// CyneTraStrings.ToFileName, the product overload with the header's own
        /// NamePlusVersionAsFileName.
        /// </summary>
        public static string htmlInstallPageCachePath(OzProductInfoOnStoreServer productInfo)
        {
            return OzStoreClient.htmlInstallPageCachePath(CyneTraStrings.ToFileName(productInfo.NamePlusVersion));
        }

        public static string htmlInstallPageCachePath(OzProduct product)
        {
            return OzStoreClient.htmlInstallPageCachePath(product.ProductHeader.NamePlusVersionAsFileName());
        }

        public static string htmlInstallPageCachePath(string namePlusVersionAsFileName)
        {
            return IO.Path.Combine(ZenbeNex.DataDir, @"Web", @"WWWRoot", "Installer", namePlusVersionAsFileName);
        }
        #endregion DownloadFromCache

        #region DownloadDataIDs
        /// <summary>
        /// Keys for the CallerData dictionary of download items, used to pass values from a request
        /// to its completion handler.
        /// </summary>
        public const string CALLER_DATA_INSTALL_AFTER_DOWNLOAD = "InstallAfterDownload";

        public const string CALLER_DATA_NAME_PLUS_VERSION = "NamePlusVersion";

        public const string CALLER_DATA_DOWNLOAD_ONLY = "DownloadOnly";

        //---------------------------------------------------------------------------------

        public const string DownloadDataID_Certificate = "Certificate";

        /// <summary>
        /// CallerDataID tags. Each request sets one of them, and ProcessItemDownloadStarted,
        /// ProcessItemDownloaded and ProcessItemDownloadFailed choose their branch by it;
        /// CheckPartlist is used only by the installed-products update check.
        /// </summary>
        const string DownloadDataID_CheckPartlist = "CheckPartlist";

        public const string DownloadDataID_Partlist = "Partlist";

        public const string DownloadDataID_Part = "Part";

        public const string DownloadDataID_Updates = "Updates";
        public const string DownloadDataID_UpdateComplete = "UpdateComplete";

        public const string DownloadDataID_Product = "Product";
        #endregion DownloadDataIDs

        /// <summary>
        /// Turns a started download into a progress event chosen by its tag. Product downloads
        /// raise the preview-started event and Part downloads the update-started event, each with
        /// the item's name-plus-version and its Hint (a percentage string). UpdateComplete and any
        /// other tag raise nothing.
        /// </summary>
        public void ProcessItemDownloadStarted(OzDownloadItem downloadItem)
        {
            if (downloadItem.CallerDataID == DownloadDataID_Certificate)
            {
                CallOnDownloadCertificateStarted();
                return;
            }

            if (downloadItem.CallerDataID == DownloadDataID_Partlist)
            {
                CallOnDownloadPartListStarted();
                return;
            }

            if (downloadItem.CallerDataID == DownloadDataID_Product)
            {
                string namePlusVersion;
                downloadItem.CallerData.TryGetValue(CALLER_DATA_NAME_PLUS_VERSION, out namePlusVersion);

                CallOnDownloadPartForPreviewStarted(namePlusVersion, downloadItem.Hint);
                return;
            }

            if (downloadItem.CallerDataID == DownloadDataID_Part)
            {
                string namePlusVersion;
                downloadItem.CallerData.TryGetValue(CALLER_DATA_NAME_PLUS_VERSION, out namePlusVersion);

                CallOnDownloadUpdateStarted(namePlusVersion, downloadItem.Hint);
                return;
            }

            if (downloadItem.CallerDataID == DownloadDataID_Updates)
            {
                CallOnDownloadUpdateListStarted();
                return;
            }

            if (downloadItem.CallerDataID == DownloadDataID_UpdateComplete)
            {
                return;
            }
        }

        /// <summary>
        /// Synchronously asks the store for a product's latest version. It returns null when the
        /// request fails, when the server answers "Not found", or when the answer cannot be parsed
        /// as a Version; for example the answer "2.1.0" gives Version 2.1.0.
        /// </summary>
        public Version GetLatestVersionNumber(string productName)
        {
            Version latestVersion = null;

            // The action and the product name are appended to whatever AppendUrlParam returns for
            // the store URL.
            string url = CyneTraStrings.AppendUrlParam(Url) + "a=GetVersion&Name=" + productName;
            OzLogger.Log(CombinedLogSource, LogLevel.DEBUG, url);
            string response, errorMessage;
            bool ok = OzHttpClient.HttpGET(url, out response, out errorMessage);
            if (!ok)
            {
                OzLogger.Log(CombinedLogSource, LogLevel.Warning, "Error whild downloading " + url + ". " + errorMessage);
                return null;
            }

            if (response == "Not found")
            {
                OzLogger.Log(CombinedLogSource, LogLevel.Warning, "Product" + productName + " not found.");
                return null;
            }

            try
            {
                latestVersion = new Version(response);
                OzLogger.Log(CombinedLogSource, LogLevel.Warning, "Product" + productName + " latest version: " + response);
            }
            catch
            {
                // Any Version parse failure (empty, malformed or out-of-range text) ends in a null
                // result.
                return null;
            }

            return latestVersion;
        }

        /// <summary>
        /// Reports whether the local RSA key exists and has a non-empty private key part.
        /// </summary>
        protected override bool isPrivateKeyAvailableForDecryption()
        {
            if (OzFeatureEncryption.RSAKey == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(OzFeatureEncryption.RSAKey.PrivateKey))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Dereferences RSAKey without a null check, so it relies on
        /// isPrivateKeyAvailableForDecryption having returned true.
        /// </summary>
        protected override string getDecryptionKey()
        {
            return OzFeatureEncryption.RSAKey.PrivateKey;
        }

        /// <summary>
        /// Logs the incoming message, tells the client manager which client received it, then lets
        /// the base class handle it.
        /// </summary>
        protected override void CallOnOnAppStoreMessageReceived(OzMessage msg)
        {
            OzLogger.Log(OzFeatureInstaller.Instance.LogSourceStoreClientMessaging, LogLevel.DEBUG, "<-- " + msg);

            OzStoreClientManager.Instance.CallOnOnAppStoreMessageReceived(this, msg);

            base.CallOnOnAppStoreMessageReceived(msg);
        }

        //---------------------------------------------------------------------------------
        public void SendMessageToStoreController(OzPDU_AppStore pdu)
        {
            // Messages are sent only once the store certificate is known, since SendMessageToStore
            // is given that certificate.
            if (Certificate == null)
            {
                return;
            }

            // Addresses have the form role@localhost@station: the destination uses this store's
            // StationID and the source uses the local computer's StationID.
            string SrcDes = "Store_Controller@localhost@" + StationID;
            string SrcSrc = "Store@localhost@" + OzFeatureMyComputer.StationID;

            string asString = OzSerialize.Serialize_Env(pdu);

            OzMessage message = new OzMessage(SrcSrc, SrcDes, asString);
            // Signed with the local RSA private key before it is logged and sent.
            message.Sign(OzFeatureEncryption.RSAKey.PrivateKey);

            OzLogger.Log(OzFeatureInstaller.Instance.LogSourceStoreClientMessaging, LogLevel.DEBUG, "--> " + message);

            SendMessageToStore(SrcDes, Certificate, message);
        }
        #region Testing
        /// <summary>
        /// When set, NeedCertificateValidation becomes false, which turns off the store certificate
        /// check and the certificate verification of downloaded parts and products;
        /// IsSignatureValid is still checked on every part and product.
        /// </summary>
        [DataMember]
        [OzA_Form("IsTestStore",
        Label = null,
        After = "<b>Test store</b>",
        Description = "If you enable this option, signature verification for installed apps will be disabled.",
        TabPage = "Advanced",
        Popup = "Only check this box, if you are a developer and you use your own store server.",
        GroupBox = "Developers",
        Order = 20)]
        public bool IsTestStore { get; set; }
        #endregion Testing

        #region Enabled(switch)
        /// <summary>
        /// Nullable so that a missing value can be told apart; the Source getter treats null as
        /// Downloaded and stores that.
        /// </summary>
        [DataMember]
        OzSource? _storeInformationSource;

        [OzA_SQLColumn("Enabled")]
		[OzA_Form("Enabled", 
        GroupBox = "Enabled", 
        TabPage = "Advanced",
        Description = "You may disable access to a store using the following checkbox.",
        Type = typeof(OzGPC_CheckBox),
        Label = "",
        LabelPosition = OzA.LabelPosition.After,
        After = "This store is enabled",
        Order = 30
        )]
        [OzA_List("Enabled", 
        Type = typeof(OzGPC_CheckboxIndicationLabel), 
        Order = 30)]
        [OzA_Details_ControlTable("Enabled", 
        Type = typeof(OzGPC_CheckboxIndication), 
        Order = 30, Section = "Store")]
        public bool Enabled
        {
            // Only an explicit false disables the store; a null value (never set) reads as
            // enabled.
            get
            {
                bool disabled = _enabled == false;
                if (disabled)
                {
                    return false;
                }

                return true;
            }
            set
            {
                _enabled = value;
            }
        }

        /// <summary>
        /// Backing value for Enabled; null counts as enabled.
        /// </summary>
        [DataMember]
        bool? _enabled;
        #endregion Enabled

        #region Source
        public enum OzSource : byte
        {
            Downloaded,
            User
        }

        [OzA_List("Source",
        Type = typeof(OzGPC_Label),
        Order = 40
        )]
        [OzA_Details_ControlTable("Source",
        Type = typeof(OzGPC_Label),
        Order = 40, Section = "Store")]
        public OzSource Source
        {
            // On first read of an unset value it stores Downloaded, so later reads and
            // serialization see a concrete value.
            get
            {
                if (!_storeInformationSource.HasValue)
                {
                    _storeInformationSource = OzSource.Downloaded;
                    return OzSource.Downloaded;
                }

                if (_storeInformationSource == OzSource.Downloaded)
                {
                    return OzSource.Downloaded;
                }

                return OzSource.User;
            }
            set
            {
                _storeInformationSource = value;
            }
        }
        #endregion Source

        #region Compatibility

        /// <summary>
        /// Filled from the Your-IP response header of the certificate download.
        /// </summary>
        [DataMember]
        public string PublicIP;

        [DataMember]
		public bool Registered;

        /// <summary>
        /// Set to the current time only when the object is first created.
        /// </summary>
        [DataMember]
        public DateTime InstallDate;

        #endregion Compatibility

        #region DownloadDataID_Partlist

        /// <summary>
        /// True unless IsTestStore is set; every certificate check in this class is gated by it.
        /// </summary>
        protected bool NeedCertificateValidation
        {
            get
            {
                bool clientShouldValidateCert = IsTestStore == false;
                return clientShouldValidateCert;
            }
        }

        /// <summary>
        /// Asks the store which of this store's installed parts have updates, by posting their
        /// names and versions with the CheckPartlist tag. Nothing is sent when a certificate is
        /// required but missing, or when no installed product belongs to this store (BuildPostData
        /// returns null).
        /// </summary>
        public void Download_Updates_BasedOnInstalledProducts()
        {
            if (NeedCertificateValidation && Certificate == null)
            {
                OzLogger.Log(CombinedLogSource, LogLevel.ERROR, "Part list cannot be downloaded due to invalid certificate: " + Url);
                return;
            }

            var downloadItem = new OzDownloadItem();
            downloadItem.Url = CyneTraStrings.AppendUrlParam(Url) + "a=CheckUpdatePartList";
            downloadItem.PostData = BuildPostData(Url);

            downloadItem.CallerID = ID;
            downloadItem.CallerDataID = DownloadDataID_CheckPartlist;

            if(downloadItem.PostData == null)
            {
                return;
            }

            OzLogger.Log(CombinedLogSource, LogLevel.DEBUG, "Downloading part list from: " + downloadItem.Url);

            _downloadProvider.Download(downloadItem);
        }

        /// <summary>
        /// Builds a form body from the installed products whose StoreURL exactly equals the given
        /// URL. Each is written as a [Name, Version] pair, for example
        /// InstalledParts=[["A","1.0"],["B","2.3"]]. Returns null when no product matches.
        /// </summary>
        private string BuildPostData(string storeClientUrl)
        {
            var installed = OzInstalledManager.Instance.GetInstalledProducts();
            var list = installed.Where(x => x.StoreURL == storeClientUrl).ToList();
            var ar = list.Select(x => new string[] { x.Name, x.Version }).ToArray();
            if (ar == null || ar.Length == 0)
            {
                return null;
            }

            var installedPartsSerialized = OzSerialize.SerializeJsonToString(ar);

            var sb = new StringBuilder();
            sb.Append("InstalledParts=");
            sb.Append(installedPartsSerialized);

            return sb.ToString();
        }

        /// <summary>
        /// Handles the CheckPartlist response, a JSON array of [name, version] pairs. Each pair is
        /// registered as an available update with the request URL as its StoreClientUrl. Any
        /// exception, including a row with fewer than two entries, is logged with the first 4096
        /// characters of the response and stops processing of the remaining rows.
        /// </summary>
        void DownloadCheckPartListComplete(OzDownloadItem downloadItem)
        {
            string errorMessage = string.Empty;
            try
            {
                string[][] manifesto = OzSerialize.DeserializeJSON<string[][]>(downloadItem.ResponseString);
                if (manifesto == null)
                {
                    return;
                }

                foreach (var part in manifesto)
                {
                    OzPartAvailableUpdate update = new OzPartAvailableUpdate {
                        Name = part[0],
                        Version = part[1],
                        StoreClientUrl = downloadItem.Url,
                    };

                    OzPartAvailableUpdateManager.Instance.Add(update);
                }
            }
            catch (Exception ex)
            {
                errorMessage =
                        "Could not parse check part list of repository " + ToString() + ". " + ex.Message + ". " +
                        "Data: " + CyneTraStrings.GetFrontWithDots(downloadItem.ResponseString, 4096);

                OzLogger.Log(CombinedLogSource, LogLevel.ERROR, errorMessage);
                return;
            }            

        }

        /// <summary>
        /// Requests the store's full part list with the Partlist tag. It is refused when a
        /// certificate is required but missing; the random no-cache string makes each request URL
        /// unique.
        /// </summary>
        public void Download_Available_PartList()
        {
            if(NeedCertificateValidation && Certificate == null)
            {
                OzLogger.Log(CombinedLogSource, LogLevel.ERROR, "Product list cannot be downloaded due to invalid certificate: " + Url);
                return;
            }

            var downloadItem = new OzDownloadItem();
            downloadItem.Url = CyneTraStrings.AppendUrlParam(Url) + "a=Download&Content=PartList" + CyneTraStrings.NoCacheRandomString();

            downloadItem.CallerID = ID;
            downloadItem.CallerDataID = DownloadDataID_Partlist;

            OzLogger.Log(CombinedLogSource, LogLevel.DEBUG, "Downloading part list from: " + downloadItem.Url);

            _downloadProvider.Download(downloadItem);
        }

        /// <summary>
        /// Parses the part list response as product info records and passes them on. A null parse
        /// result is logged; exceptions from parsing and from the processing that follows are both
        /// caught here and logged as parse failures.
        /// </summary>
        void processDownloadedPartListItem(OzDownloadItem downloadItem)
        {
            try
            {
                List<OzProductInfoOnStoreServer> productInfoList = OzSerialize.DeserializeJSON<List<OzProductInfoOnStoreServer>>(downloadItem.ResponseString);
                if (productInfoList == null)
                {
                    string errorMessage = "Could not parse downloaded part list of repository " + ToString() + ". " +
                        "Data: " + CyneTraStrings.GetFrontWithDots(downloadItem.ResponseString, 4096);
                    OzLogger.Log(CombinedLogSource, LogLevel.ERROR, "Product list cannot be downloaded from " + Url + errorMessage);
                    return;
                }

                OzLogger.Log(CombinedLogSource, LogLevel.DEBUG, "Part list received with " + productInfoList.Count + " items from: " + Url);

                processDownloadedPartList(productInfoList);
            }
            catch (Exception ex)
            {
                string errorMessage = "Could not parse downloaded part list of repository " + ToString() + ". " + ex.Message + ". " +
                    "Data: " + CyneTraStrings.GetFrontWithDots(downloadItem.ResponseString, 4096);
                OzLogger.Log(CombinedLogSource, LogLevel.ERROR, "Product list cannot be downloaded from " + Url + errorMessage);
            }
        }

        /// <summary>
        /// Processes a received part list in a fixed order: stamp each record with this store's
        /// name and URL, clear ProductInfos, pick the entries to download, raise the list-completed
        /// event with that count, queue description downloads, then product downloads, and finally
        /// notify the client manager. An empty list returns before ProductInfos is cleared or any
        /// event is raised.
        /// </summary>
        void processDownloadedPartList(List<OzProductInfoOnStoreServer> productInfoList)
        {
            if (productInfoList == null || productInfoList.Count == 0)
            {
                return;
            }

            setStoreInformation(productInfoList);

            // Cleared before selection so that isProductDownloadRequired sees only entries from
            // this list; a name-plus-version that appears twice in the list is found on its second
            // occurrence and is always selected.
            ProductInfos.Clear();

            // The install page requests are queued before the product requests, so both run
            // through the provider in that order.
            var idsToDownload = getProductListToDownload(productInfoList);

            CallOnDownloadPartListCompleted(idsToDownload.Count);

            downloadProductDescriptions(idsToDownload);
            downloadProductInfos(idsToDownload);

            OzStoreClientManager.Instance.CallOnProductListUpdated(this);
        }

        private void setStoreInformation(List<OzProductInfoOnStoreServer> productInfos)
        {
            foreach (var productInfo in productInfos)
            {
                productInfo.StoreName = Name;
                productInfo.StoreURL = Url;
            }
        }

        /// <summary>
        /// Keeps the server's order and includes only entries for which isProductDownloadRequired
        /// returns true.
        /// </summary>
        List<OzProductInfoOnStoreServer> getProductListToDownload(List<OzProductInfoOnStoreServer> productInfoList)
        {
            List<OzProductInfoOnStoreServer> productsToDownload = new List<OzProductInfoOnStoreServer>();
            foreach (OzProductInfoOnStoreServer productOnServer in productInfoList)
            {
                if (!isProductDownloadRequired(productOnServer))
                {
                    continue;
                }

                productsToDownload.Add(productOnServer);
            }

            return productsToDownload;
        }

        /// <summary>
        /// Has a side effect: each new entry is added to ProductInfos. It returns true for an entry
        /// already present (a repeat within the same list) and for entries flagged as a product
        /// that are not yet in the local product list; other parts and locally available products
        /// return false.
        /// </summary>
        bool isProductDownloadRequired(OzProductInfoOnStoreServer productOnServer)
        {
            OzProductInfoOnStoreServer productCached;
            if (ProductInfos.TryGetValue(productOnServer.NamePlusVersion, out productCached))
            {
                OzLogger.Log(CombinedLogSource, LogLevel.DEBUG, "Known product: " + productOnServer.NamePlusVersion);
                return true;
            }

            ProductInfos.Add(productOnServer);

            if (productOnServer.Product && !isProductAvailableLocally(productOnServer.NamePlusVersion))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Queues one install page download per entry; entries whose page is already cached or that
        /// have no install page URL are skipped inside DownloadProductDescription.
        /// </summary>
        private void downloadProductDescriptions(List<OzProductInfoOnStoreServer> productInfoListToDownload)
        {
            foreach (var productInfoToDownload in productInfoListToDownload)
            {
                DownloadProductDescription(productInfoToDownload);
            }
        }

        /// <summary>
        /// Gives each product a progress percentage and either reports it as done at once (already
        /// available locally) or queues its download. An empty list runs no iterations, so the
        /// division is never done with zero items.
        /// </summary>
        private void downloadProductInfos(List<OzProductInfoOnStoreServer> productInfoListToDownload)
        {
            int numberOfParts = productInfoListToDownload.Count;
            int numberOfPartsDownloaded = 1;

            foreach (var productInfoToDownload in productInfoListToDownload)
            {
                // The counter starts at 1, so the value is the share finished after this item;
                // with four items the hints are 25%, 50%, 75% and 100%.
                int progress = (int)Math.Round(((float)numberOfPartsDownloaded / (float)numberOfParts) * 100);
                numberOfPartsDownloaded++;

                bool isAvailableLocally = isProductAvailableLocally(productInfoToDownload.NamePlusVersion);
                if (isAvailableLocally)
                {
                    // A locally available product gets both started and completed events with the
                    // same hint so progress listeners still see every item.
                    CallOnDownloadPartForPreviewStarted(productInfoToDownload.NamePlusVersion, progress.ToString() + "%");
                    CallOnDownloadPartForPreviewCompleted(productInfoToDownload.NamePlusVersion, progress.ToString() + "%");
                    continue;
                }

                DownloadProductForPreview(productInfoToDownload.NamePlusVersion, false, progress);
                continue;
            }
        }


        /// <summary>
        /// Progress events for the download stages; each Call helper raises its event with this
        /// client as sender.
        /// </summary>
        public event EventHandler OnDownloadCertificateStarted;
        void CallOnDownloadCertificateStarted()
        {
            OnDownloadCertificateStarted.Raise(this, EventArgs.Empty);
        }

        public event EventHandler OnDownloadCertificateCompleted;
        void CallOnDownloadCertificateCompleted()
        {
            OnDownloadCertificateCompleted.Raise(this, EventArgs.Empty);
        }

        public event EventHandler OnDownloadPartListStarted;
        void CallOnDownloadPartListStarted()
        {
            OnDownloadPartListStarted.Raise(this, EventArgs.Empty);
        }

        public event EventHandler<OzEventArgs<int>> OnDownloadPartListCompleted;
        void CallOnDownloadPartListCompleted(int numberofPartsToDownload)
        {
            OnDownloadPartListCompleted.Raise(this, new OzEventArgs<int>(numberofPartsToDownload));
        }

        public event EventHandler<OzEventArgs<string, string>> OnDownloadPartForPreviewStarted;
        void CallOnDownloadPartForPreviewStarted(string partname, string hint)
        {
            OnDownloadPartForPreviewStarted.Raise(this, new OzEventArgs<string, string>(partname, hint));
        }

        public event EventHandler<OzEventArgs<string, string>> OnDownloadPartForPreviewCompleted;
        void CallOnDownloadPartForPreviewCompleted(string partname, string hint)
        {
            OnDownloadPartForPreviewCompleted.Raise(this, new OzEventArgs<string, string>(partname, hint));
        }

        public event EventHandler OnDownloadUpdateListStarted;
        void CallOnDownloadUpdateListStarted()
        {
            OnDownloadUpdateListStarted.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised by CallOnDownloadUpdateListCompleted with the number of updates received (0 when
        /// the list is null).
        /// </summary>
        public event EventHandler<OzEventArgs<int>> OnDownloadUpdateListStartedCompleted;
        void CallOnDownloadUpdateListCompleted(int numberOfUpdates)
        {
            OnDownloadUpdateListStartedCompleted.Raise(this, new OzEventArgs<int>(numberOfUpdates));
        }

        public event EventHandler<OzEventArgs<string, string>> OnDownloadUpdateStarted;
        void CallOnDownloadUpdateStarted(string partname, string hint)
        {
            OnDownloadUpdateStarted.Raise(this, new OzEventArgs<string, string>(partname, hint));
        }

        public event EventHandler<OzEventArgs<string>> OnDownloadUpdateCompleted;
        void CallOnDownloadUpdateCompleted(string partname)
        {
            OnDownloadUpdateCompleted.Raise(this, new OzEventArgs<string>(partname));
        }
        #endregion DownloadDataID_Partlist

        /// <summary>
        /// Not serialized, so it resets for each instance. Once set it is never cleared, so
        /// DownloadCertificateIfNotAvailable makes at most one attempt per instance, even if that
        /// attempt fails.
        /// </summary>
        bool _certificateDownloadRequestIssued = false;

        /// <summary>
        /// The certificate is requested before the base class's periodic work.
        /// </summary>
        protected override void periodicDownloadNow()
        {
            DownloadCertificateIfNotAvailable();
            base.periodicDownloadNow();
        }

        /// <summary>
        /// The flag is set before the certificate check, so a client that already has a certificate
        /// also gives up its one automatic attempt; DownloadCertificate can still be called
        /// directly.
        /// </summary>
        public void DownloadCertificateIfNotAvailable()
        {
            if (_certificateDownloadRequestIssued)
            {
                return;
            }

            _certificateDownloadRequestIssued = true;

            if (Certificate != null)
            {
                return;
            }

            DownloadCertificate();
        }

        /// <summary>
        /// Posts the installed product headers and installed update records and asks the store for
        /// updates, tagged Updates; the reply is handled by DownloadUpdateListComplete.
        /// </summary>
        public void Download_Updates_BasedOnStoreControllRequest()
        {
            var downloadItem = new OzDownloadItem();
            downloadItem.Url = CyneTraStrings.AppendUrlParam(Url) + "a=Update&Content=CheckForUpdates";

            downloadItem.CallerID = ID;
            downloadItem.CallerDataID = DownloadDataID_Updates;
            downloadItem.PostData = buildPostData();

            OzLogger.Log(M.LogSource, LogLevel.DEBUG, "Downloading updates from: " + downloadItem.Url);

            _downloadProvider.Download(downloadItem);
        }

        /// <summary>
        /// Builds InstalledParts=&lt;json&gt;&amp;InstalledUpdates=&lt;json&gt;, with each JSON
        /// list URL-encoded so it is safe in a form body.
        /// </summary>
        private string buildPostData()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("InstalledParts=");
            string installedPartList = buildInstalledPartList();
            sb.Append(CyneTraStrings.UrlEncode(installedPartList));

            sb.Append("&");

            sb.Append("InstalledUpdates=");
            string installedUpdatesList = buildInstalledUpdatesList();
            sb.Append(CyneTraStrings.UrlEncode(installedUpdatesList));

            return sb.ToString();
        }

        /// <summary>
        /// Includes every installed product's header, whatever store it came from.
        /// </summary>
        string buildInstalledPartList()
        {
            List<OzProductHeader> installedProducts = OzInstalledManager.Instance.GetInstalledProducts().Select(x => x.ProductHeader).ToList();

            return OzSerialize.SerializeJsonEnvToString(installedProducts);
        }

        /// <summary>
        /// Copies all update records from the update manager into a list for serialization.
        /// </summary>
        string buildInstalledUpdatesList()
        {
            List<OzProductUpdate> updates = new List<OzProductUpdate>();
            var installedUpdates = OzProductUpdateManager.Instance.Select().Query();
            foreach (var item in installedUpdates)
            {
                updates.Add(item);
            }

            return OzSerialize.SerializeJsonEnvToString(updates);
        }

        /// <summary>
        /// Handles the update list reply. An empty reply is logged as an error, and the literal
        /// "Could not find requested 'update' content" means there are no updates and is ignored.
        /// Any other reply is deserialized and processed; failures are logged with the first 4096
        /// characters of the reply.
        /// </summary>
        void DownloadUpdateListComplete(OzDownloadItem downloadItem)
        {
            string errorMessage = string.Empty;
            if (string.IsNullOrEmpty(downloadItem.ResponseString))
            {
                errorMessage = "Empty response received. " + ToString() + ".";
                OzLogger.Log(M.LogSource, LogLevel.ERROR, errorMessage);
                return;
            }

            if (downloadItem.ResponseString == "Could not find requested 'update' content")
            {
                return;
            }

            try
            {

                // The as cast gives null when the deserialized object is not a
                // List<OzProductUpdate>, which then takes the error branch below.
                List<OzProductUpdate> productUpdateList = OzSerialize.DeserializeJsonEnv(downloadItem.ResponseString) as List<OzProductUpdate>;
                if (productUpdateList == null)
                {
                    errorMessage = "Could not process product update list of repository " + ToString() + ". " +
                        CyneTraStrings.GetFrontWithDots(downloadItem.ResponseString, 4096);

                    OzLogger.Log(M.LogSource, LogLevel.ERROR, errorMessage);
                    return;
                }

                processDownloadedUpdates(productUpdateList);
            }
            catch
            {
                errorMessage = "Could not parse product update list of repository " + ToString() + ". " + CyneTraStrings.GetFrontWithDots(downloadItem.ResponseString, 4096);
                OzLogger.Log(M.LogSource, LogLevel.ERROR, errorMessage);
            }

        }

        /// <summary>
        /// Raises the list-completed event with the total count, then for each update not yet
        /// recorded it stamps this store's URL, queues its part for download and installation, and
        /// records the update. Each update runs in its own try block, so one failure is logged and
        /// added to the log text without stopping the others.
        /// </summary>
        void processDownloadedUpdates(List<OzProductUpdate> productUpdateList)
        {
            if (productUpdateList == null)
            {
                CallOnDownloadUpdateListCompleted(0);
                return;
            }

            OzLogger.Log(CombinedLogSource, LogLevel.DEBUG, "Updates received. " + productUpdateList.Count.ToString() + " updates");
            CallOnDownloadUpdateListCompleted(productUpdateList.Count);

            StringBuilder installationLog = new StringBuilder();

            int numberOfParts = productUpdateList.Count;
            int numberOfPartsDownloaded = 1;

            foreach (OzProductUpdate productUpdate in productUpdateList)
            {
                try
                {
                    // Updates already recorded by ID are skipped and do not advance the progress
                    // counter.
                    if (OzProductUpdateManager.Instance.ContainsKey(productUpdate.ID))
                    {
                        OzLogger.Log(M.LogSource, LogLevel.DEBUG, "Product update " + productUpdate.ID + " already installed.");
                        continue;
                    }

                    productUpdate.URL = Url;

                    // Only processed updates advance the counter, so with four updates of which
                    // the first is already recorded, the others get 25%, 50% and 75%.
                    int progress = (int)Math.Round(((float)numberOfPartsDownloaded / (float)numberOfParts) * 100);
                    numberOfPartsDownloaded++;

                    DownloadPartForInstallation(productUpdate.NamePlusVersion, progress, true);

                    installationLog.Append(productUpdate.ToString() + " installed successfully");
                    
                    // The update is recorded right after its download request is queued, before
                    // the part is received or installed.
                    OzProductUpdateManager.Instance.Add(productUpdate);
                }
                catch (Exception ex)
                {
                    var m = "Product update error " + productUpdate.ToString() + ". " + ex.Message;
                    OzLogger.Log(M.LogSource, LogLevel.ERROR, m);
                    installationLog.Append(m);
                }
            }

            // A report is sent whenever the list is non-empty, even if every update was skipped.
            if (productUpdateList.Count == 0)
            {
                return;
            }

            ReportUpdateCompleted(productUpdateList, installationLog.ToString());
        }

        /// <summary>
        /// Posts the full update list, including skipped items, and the collected log text; the
        /// UpdateComplete tag makes ProcessItemDownloaded ignore the reply.
        /// </summary>
        private void ReportUpdateCompleted(List<OzProductUpdate> productUpdateList, string updateLog)
        {
            var downloadItem = new OzDownloadItem();
            downloadItem.Url = CyneTraStrings.AppendUrlParam(Url) + "a=Update&Content=UpdatesCompleted";
            downloadItem.PostData = BuildPostData(productUpdateList, updateLog);

            downloadItem.CallerID = ID;
            downloadItem.CallerDataID = DownloadDataID_UpdateComplete;

            OzLogger.Log(M.LogSource, LogLevel.DEBUG, "Downloading updates from: " + downloadItem.Url);

            _downloadProvider.Download(downloadItem);
        }

        /// <summary>
        /// Builds InstalledUpdates=&lt;json&gt;&amp;UpdateLog=&lt;text&gt;, with both values
        /// URL-encoded.
        /// </summary>
        string BuildPostData(List<OzProductUpdate> ProductUpdates, string UpdateLog)
        {
            string installedPartsSerialized = OzSerialize.SerializeJsonEnvToString(ProductUpdates);

            StringBuilder sb = new StringBuilder();
            sb.Append("InstalledUpdates=");
            sb.Append(CyneTraStrings.UrlEncode(installedPartsSerialized));
            sb.Append("&");
            sb.Append("UpdateLog=");
            sb.Append(CyneTraStrings.UrlEncode(UpdateLog));
            return sb.ToString();
        }

        #region DownloadDataID_Certificate
        /// <summary>
        /// Queues the certificate chain download with the Certificate tag; nothing happens when the
        /// store URL is empty.
        /// </summary>
        public void DownloadCertificate()
        {
            if(string.IsNullOrEmpty(Url))
            {
                return;
            }

            var downloadItem = new OzDownloadItem();
            downloadItem.Url = CyneTraStrings.AppendUrlParam(Url) + "a=Download&Content=Certificate";

            downloadItem.CallerID = ID;
            downloadItem.CallerDataID = DownloadDataID_Certificate;

            OzLogger.Log(CombinedLogSource, LogLevel.DEBUG, "Downloading certificate from: " + downloadItem.Url);

            _downloadProvider.Download(downloadItem);
        }

        /// <summary>
        /// The public IP header is read before parsing, so it is recorded even when the certificate
        /// cannot be parsed. StringToX509Chain splits the response into the main certificate and
        /// the extra chain certificates.
        /// </summary>
        void processDownloadedCertificateItem(OzDownloadItem downloadItem)
        {
            extractPublicIPFromDownloadItem(downloadItem);

            X509Certificate2 cert;
            X509Certificate2Collection additionalCertificates;
            string error;
            bool ok = OzCertificateChainFromString.StringToX509Chain(downloadItem.ResponseString, out cert, out additionalCertificates, out error);
            if (!ok)
            {
                OzLogger.Log(CombinedLogSource, LogLevel.DEBUG, "Could not parse downloaded cretificate: (" + downloadItem.Url + ") " + error);
                return;
            }

            processDownloadedCertificate(cert, additionalCertificates);
        }

        /// <summary>
        /// The completed event fires before any check, so listeners see it even when the
        /// certificate is dropped. When validation is required, the chain must pass
        /// IsOzekiSignedCert; otherwise both certificate values are cleared. An accepted
        /// certificate is stored, the manager is given this client through UpdateItem, and
        /// OnCertificateAvailable is raised.
        /// </summary>
        void processDownloadedCertificate(X509Certificate2 certificate, X509Certificate2Collection additionalCerts)
        {
            CallOnDownloadCertificateCompleted();
            if (certificate == null)
            {
                OzLogger.Log(CombinedLogSource, LogLevel.ERROR, "Received certificate is not valid. Certificate dropped.");
                return;
            } 

            if(NeedCertificateValidation)
            {
                bool signatureIsoValid = OzFeatureEncryption.IsOzekiSignedCert(certificate, additionalCerts);
                if (!signatureIsoValid)
                {
                    // With Certificate null, the part list and update check requests are refused
                    // and product verification fails until a valid certificate is stored; the one
                    // automatic attempt in DownloadCertificateIfNotAvailable has already been
                    // used.
                    Certificate = null;
                    AdditionalCertificates = null;

                    OzLogger.Log(CombinedLogSource, LogLevel.ERROR, "Received certificate is not signed with Ozeki Root Certificate. Certificate dropped.");
                    return;
                }
            }

            Certificate = certificate;
            AdditionalCertificates = additionalCerts;

            OzStoreClientManager.Instance.UpdateItem(this);
            callOnCertificateAvailable();
        }

        /// <summary>
        /// Copies the Your-IP response header, when present, into PublicIP and registers it with
        /// the local computer feature.
        /// </summary>
        void extractPublicIPFromDownloadItem(OzDownloadItem downloadItem)
        {
            var key = "Your-IP";
            if (downloadItem.ResponseHeaders != null && downloadItem.ResponseHeaders.ContainsKey(key))
            {
                PublicIP = downloadItem.ResponseHeaders[key];
                OzFeatureMyComputer.Instance.RegisterPublicIP(PublicIP);
            }
        }

        public event EventHandler OnCertificateAvailable;
        void callOnCertificateAvailable()
        {
            OnCertificateAvailable.Raise(this);
        }

        #endregion DownloadDataID_Certificate

        #region IOzLogSource

        public OzLogSource LogSource
        {
            get
            {
                return M.LogSource;
            }
        }

        #endregion IOzLogSource

        /// <summary>
        /// Sends a completed download to its handler by tag. UpdateComplete replies are ignored; an
        /// item with any other tag is logged as unexpected only when its response is non-blank.
        /// </summary>
        public void ProcessItemDownloaded(OzDownloadItem downloadItem)
        {
            if (downloadItem.CallerDataID == DownloadDataID_Certificate)
            {
                OzLogger.Log(CombinedLogSource, LogLevel.DEBUG, "Certificate received from " + downloadItem.Url);
                processDownloadedCertificateItem(downloadItem);
                return;
            }

            if (downloadItem.CallerDataID == DownloadDataID_Partlist)
            {
                OzLogger.Log(CombinedLogSource, LogLevel.DEBUG, "Part list received from " + downloadItem.Url);
                processDownloadedPartListItem(downloadItem);
                return;
            }

            if (downloadItem.CallerDataID == DownloadDataID_InstallUrl)
            {
                OzLogger.Log(CombinedLogSource, LogLevel.DEBUG, "Description received from " + downloadItem.Url);
                processDownloadedProductDescriptionItem(downloadItem);
                return;
            }

            if (downloadItem.CallerDataID == DownloadDataID_Product)
            {
                OzLogger.Log(CombinedLogSource, LogLevel.DEBUG, "Product received from " + downloadItem.Url);
                processDownloadedProductForPreviewItem(downloadItem);
                return;
            }

            if (downloadItem.CallerDataID == DownloadDataID_Part)
            {
                OzLogger.Log(CombinedLogSource, LogLevel.DEBUG, "Part received from " + downloadItem.Url);
                processDownloadedPartForInstallation(downloadItem);
                return;
            }

            if (downloadItem.CallerDataID == DownloadDataID_Updates)
            {
                OzLogger.Log(CombinedLogSource, LogLevel.DEBUG, "Update list received from " + downloadItem.Url);
                DownloadUpdateListComplete(downloadItem);
                return;
            }

            if (downloadItem.CallerDataID == DownloadDataID_CheckPartlist)
            {
                OzLogger.Log(CombinedLogSource, LogLevel.DEBUG, "Update part list received from " + downloadItem.Url);
                DownloadCheckPartListComplete(downloadItem);
                return;
            }

            if (downloadItem.CallerDataID == DownloadDataID_UpdateComplete)
            {
                return;
            }

            if (downloadItem.ResponseString == null || downloadItem.ResponseString.Trim().Length == 0)
            {
                return;
            }

            OzLogger.Log(CombinedLogSource, LogLevel.ERROR, "Unexpected content received from " + downloadItem.Url + ". " + downloadItem.ResponseString);
        }

        /// <summary>
        /// Every failure is logged. Only failed Part downloads that carry a name-plus-version also
        /// abort the matching pending installation.
        /// </summary>
        public void ProcessItemDownloadFailed(OzDownloadItem downloadItem)
        {
            string errorMessage = "Download failed: " + downloadItem.Url;
            OzLogger.Log(CombinedLogSource, LogLevel.ERROR, errorMessage);

            if (downloadItem.CallerDataID != DownloadDataID_Part)
            {
                return;
            }

            string namePlusVersion;
            if (!downloadItem.CallerData.TryGetValue(CALLER_DATA_NAME_PLUS_VERSION, out namePlusVersion))
            {
                return;
            }

            OzInstallManager.Instance.AbortInstallation(downloadItem.Url, namePlusVersion, errorMessage);
        }

        #region OzObject

        /// <summary>
        /// A newly created client gets an install date, is enabled and is marked as user-entered;
        /// loaded clients keep their stored values. In both cases a new ProductInfos manager is
        /// built and the install manager events are subscribed, which SafeDispose undoes.
        /// </summary>
        protected override void InitLoadedOrCreated2(OzCreateAction createAction)
        {
            if (createAction == OzCreateAction.Created)
            {
                initInstallDate();
                Enabled = true;
                Source = OzSource.User;
            }

            initProductInfos();

            OzInstallManager.Instance.OnPartInstalled += InstallManager_OnSoftwareInstalled;
            OzInstallManager.Instance.OnPartInstallationFailed += InstallManager_OnSoftwareInstallationFailed;
        }
       
        protected override void SafeDispose()
        {
            OzInstallManager.Instance.OnPartInstalled -= InstallManager_OnSoftwareInstalled;
            OzInstallManager.Instance.OnPartInstallationFailed -= InstallManager_OnSoftwareInstallationFailed;
        }
        #endregion OzObject

        #region ProductInfos
        void initInstallDate()
        {
            InstallDate = OzDateTime.Now;
        }

        #region ForPreview

        /// <summary>
        /// Built from the client's Name at init time and not serialized, so it is empty after every
        /// load until a part list arrives.
        /// </summary>
        void initProductInfos()
        {
            ProductInfos = new OzProductInfoOnStoreServerManager(this.Name);
        }

        void InstallManager_OnSoftwareInstalled(object sender, OzEventArgs<OzProductSoftware> e)
        {
        }

        void InstallManager_OnSoftwareInstallationFailed(object sender, OzEventArgs<OzProductSoftware, string> e)
        {
        }

        /// <summary>
        /// Just for checking if the product is available on the server instead of listing all the available products on a given server
        /// </summary>
        public OzProductInfoOnStoreServerManager ProductInfos;
        #endregion Product available on store server
        #endregion ProductInfos

        #region DownloadDataID_Part

        /// <summary>
        /// Queues a part download for installation after canDownloadPart has passed. The request
        /// URL names the part only by name, while CallerData keeps the full name-plus-version and
        /// the install flag as bool.ToString text ("True"/"False"), which
        /// processDownloadedPartForInstallation reads back with bool.TryParse.
        /// </summary>
        public void DownloadPartForInstallation(string namePlusVersion, int progress = 100, bool installAfterDownload = true)
        {
            string name;
            Version version;
            if (!canDownloadPart(namePlusVersion, out name, out version))
            {
                return;
            }

            string url = CyneTraStrings.AppendUrlParam(Url) +
                        "a=Download&Content=Part" +
                        "&PartName=" + CyneTraStrings.UrlEncode(name);

            var downloadItem = new OzDownloadItem
            {
                Url = url,
                Hint = progress.ToString() + "%",
                CallerID = ID,
                CallerDataID = DownloadDataID_Part,
                IsFileRequest = true,
            };

            downloadItem.CallerData.TryAdd(CALLER_DATA_NAME_PLUS_VERSION, namePlusVersion);
            downloadItem.CallerData.TryAdd(CALLER_DATA_INSTALL_AFTER_DOWNLOAD, installAfterDownload.ToString());

            OzLogger.Log(CombinedLogSource, LogLevel.DEBUG, "Downloading (" + namePlusVersion + ") from: " + downloadItem.Url);

            _downloadProvider.Download(downloadItem);
        }

        /// <summary>
        /// Refuses the download when the name-plus-version cannot be split into name and version,
        /// when this or a newer version is installed, when it is already in the install or download
        /// queue, or when IsProductInDownloadQueue finds a matching queued download. The checks run
        /// in that order and the first one that matches stops the rest.
        /// </summary>
        private bool canDownloadPart(string namePlusVersion, out string name, out Version version)
        {
            if (!OzInstallManager.TryGetNameAndVersion(namePlusVersion, out name, out version))
            {
                OzLogger.Log(CombinedLogSource, LogLevel.ERROR, "Cannot be downloaded due to invalid naming: " + namePlusVersion);
                return false;
            }

            if (isInstalledOrNewer(namePlusVersion))
            {
                OzLogger.Log(CombinedLogSource, LogLevel.DEBUG, "This or a newer version is already installed: " + namePlusVersion);
                return false;
            }

            if (IsProductDownloaded(namePlusVersion))
            {
                OzLogger.Log(CombinedLogSource, LogLevel.DEBUG, "This or a newer version is already in the install queue: " + namePlusVersion);
                return false;
            }

            if (IsProductInDownloadQueue(namePlusVersion))
            {
                OzLogger.Log(CombinedLogSource, LogLevel.DEBUG, "This or a newer version is already in the download queue: " + namePlusVersion);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads back the name-plus-version and install flag stored at request time; if either is
        /// missing or the flag does not parse as a bool, the part is dropped without a message.
        /// </summary>
        void processDownloadedPartForInstallation(OzDownloadItem downloaded)
        {
            string namePlusVersion;
            if (!downloaded.CallerData.TryGetValue(CALLER_DATA_NAME_PLUS_VERSION, out namePlusVersion))
            {
                return;
            }

            string str_installAfterDownload;
            if (!downloaded.CallerData.TryGetValue(CALLER_DATA_INSTALL_AFTER_DOWNLOAD, out str_installAfterDownload))
            {
                return;
            }

            bool installAfterDownload;
            if (!bool.TryParse(str_installAfterDownload, out installAfterDownload))
            {
                return;
            }

            processPartBeforeInstallation(downloaded.Url, namePlusVersion, downloaded.ResponseBytes, installAfterDownload);
        }

        /// <summary>
        /// Builds the expected product header from the requested name-plus-version before the bytes
        /// are checked.
        /// </summary>
        void processPartBeforeInstallation(string storeUrl, string namePlusVersion, byte[] bytes, bool installAfterDownload)
        {
            OzLogger.Log(CombinedLogSource, LogLevel.DEBUG, "Received (PS): " + namePlusVersion);

            string name;
            Version version;
            if (!OzInstallManager.TryGetNameAndVersion(namePlusVersion, out name, out version))
            {
                OzLogger.Log(CombinedLogSource, LogLevel.ERROR, "Cannot be installed due to invalid naming: " + namePlusVersion);
                return;
            }

            OzProductHeader productHeader = new OzProductHeader()
            {
                Name = name,
                Version = version.ToString(3),
                StoreURL = Url
            };

            processPartForInstallation(productHeader, bytes, installAfterDownload);
        }

        /// <summary>
        /// Runs the checks in order: parse the signed package, confirm the received version is not
        /// lower than requested, check the signature, verify the certificate when required, and
        /// make sure the part is present. Each failure logs and aborts the pending installation. A
        /// part for an unsupported platform is dropped with only a warning, and one that passes
        /// everything goes to the install managers.
        /// </summary>
        void processPartForInstallation(OzProductHeader ProductHeader, byte[] bytes, bool installAfterDownload)
        {
            string namePlusVersion = ProductHeader.NamePlusVersion;

            // The completed event is raised as soon as the bytes arrive, before any check.
            CallOnDownloadUpdateCompleted(namePlusVersion);

            OzProductSoftwareSigned productSoftwareSigned;
            string errorMessage;
            if (!bytesToProduct(bytes, out productSoftwareSigned, out errorMessage))
            {
                OzLogger.Log(CombinedLogSource, LogLevel.ERROR, errorMessage);
                OzInstallManager.Instance.AbortInstallation(ProductHeader, errorMessage);
                return;
            }

            if (!isRequestedVersionOrNewer(ProductHeader, productSoftwareSigned))
            {
                errorMessage = "The part version is lower than expected. " +
                                "Part requested: " + namePlusVersion + ". " +
                                "Part received: " + productSoftwareSigned.Part.NamePlusVersion;

                OzLogger.Log(CombinedLogSource, LogLevel.ERROR, errorMessage);
                OzInstallManager.Instance.AbortInstallation(ProductHeader, errorMessage);
                return;
            }

            // From here on, messages use the version actually received, which may be newer than
            // the one requested.
            namePlusVersion = productSoftwareSigned.Part.NamePlusVersion;

            OzLogger.Log(CombinedLogSource, LogLevel.DEBUG, "Checking signature: " + namePlusVersion);
            if (!productSoftwareSigned.IsSignatureValid())
            {
                string errorMessage2 = "Signature is not valid. Product software dropped: " + namePlusVersion;
                OzLogger.Log(CombinedLogSource, LogLevel.ERROR, errorMessage2);
                OzInstallManager.Instance.AbortInstallation(ProductHeader, errorMessage2);
                return;
            }

            OzLogger.Log(CombinedLogSource, LogLevel.DEBUG, "Verifying certificate: " + namePlusVersion);
            if (NeedCertificateValidation && !productSoftwareSigned.Verify(Certificate, AdditionalCertificates))
            {
                string errorMessage3 = "Certificate is not valid. Dropped: " + namePlusVersion;
                OzLogger.Log(CombinedLogSource, LogLevel.ERROR, errorMessage3);
                OzInstallManager.Instance.AbortInstallation(ProductHeader, errorMessage3);
                return;
            }

            OzProductSoftware software = productSoftwareSigned.Part;
            if (software == null)
            {
                string errorMessage3 = "Software is null. Package dropped: " + namePlusVersion;
                OzLogger.Log(CombinedLogSource, LogLevel.ERROR, errorMessage3);
                OzInstallManager.Instance.AbortInstallation(ProductHeader, errorMessage3);
                return;
            }

            // This case logs a warning but does not call AbortInstallation.
            if (!CyneTraWindows.IsCurrentPlatformSupported(software.Platforms))
            {
                OzLogger.Log(CombinedLogSource, LogLevel.Warning, "The part received does not support the current operating system. Part dropped: " + software);
                return;
            }

            addPartToInstallManager(software, installAfterDownload);
        }

        /// <summary>
        /// Parses the signed package; a null Part and any exception both turn into false with an
        /// error message that gives the data length.
        /// </summary>
        public bool bytesToProduct(byte[] data, out OzProductSoftwareSigned product, out string errorMessage)
        {
            product = null;
            errorMessage = string.Empty;

            try
            {
                product = new OzProductSoftwareSigned(data);
                if (product != null && product.Part != null)
                {
                    return true;
                }

                errorMessage = "Could not parse product data (signed part): " + data.Length.ToString() + " bytes. ";
                return false;
            }
            catch (Exception ex)
            {
                errorMessage = "Could not parse product product data: " + data.Length.ToString() + " bytes. " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns true when the received part's version equals or is higher than the version in
        /// the expected header. For example, header 2.0.0 with part 2.1.0 gives true and a debug
        /// log, while part 1.9.0 gives false.
        /// </summary>
        bool isRequestedVersionOrNewer(OzProductHeader ProductHeader, OzProductSoftwareSigned psSigned)
        {
            Version requestedVersion = new Version(psSigned.Part.Version);
            Version versionWeReceived = new Version(ProductHeader.Version);

            if (requestedVersion == versionWeReceived)
            {
                return true;
            }

            if(requestedVersion > versionWeReceived)
            {
                OzLogger.Log(CombinedLogSource, LogLevel.DEBUG, "The part version is higher than requested. Part requested: " + ProductHeader.NamePlusVersion + ". Part received: " + psSigned.Part.NamePlusVersion);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stamps the part with this store's name and URL, calls RequestInstall and then adds the
        /// part to the install-ready manager.
        /// </summary>
        void addPartToInstallManager(OzProductSoftware product, bool installAfterDownload)
        {
            setStoreInformation(product);

            OzLogger.Log(CombinedLogSource, LogLevel.DEBUG, "Registering for installation: " + product);

            // The flag passed on is the negation of installAfterDownload: true becomes false and
            // false becomes true.
            bool installImmediately = installAfterDownload == true ? false : true;
            OzInstallReadyManager.Instance.RequestInstall(product, installImmediately);

            OzInstallReadyManager.Instance.Add(product);
        }

        private void setStoreInformation(OzProductSoftware product)
        {
            product.ProductHeader.StoreName = Name;
            product.ProductHeader.StoreURL = Url;
        }

        /// <summary>
        /// True when the same or a newer version of the part is in the install queue or among
        /// queued part downloads.
        /// </summary>
        public bool IsProductDownloaded(string namePlusVersion)
        {
            if (isInInstallQueue(namePlusVersion))
            {
                return true;
            }

            if (isInDownloadQueue(namePlusVersion))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks only Part downloads. A match is the same name with a version equal to or higher
        /// than the requested one, or an exactly equal name-plus-version string; for example a
        /// request for version 1.2 matches a queued 1.3 of the same name.
        /// </summary>
        bool isInDownloadQueue(string namePlusVersion)
        {
            string name;
            Version newerVersion;
            // The parse result is ignored; name and version stay as the parser leaves them when
            // the text cannot be split.
            OzInstallManager.TryGetNameAndVersion(namePlusVersion, out name, out newerVersion);

            var downloads = OzDownloadManager.Instance.Select().Query();
            foreach (OzDownloadItem download in downloads)
            {
                if (download.CallerDataID != DownloadDataID_Part)
                {
                    continue;
                }

                string namePlusVersion_download;
                download.CallerData.TryGetValue(CALLER_DATA_NAME_PLUS_VERSION, out namePlusVersion_download);

                string name2;
                Version version2;
                OzInstallManager.TryGetNameAndVersion(namePlusVersion_download, out name2, out version2);

                if (name2 == name && version2 >= newerVersion)
                {
                    return true;
                }

                if (namePlusVersion_download == namePlusVersion)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same matching rule as isInDownloadQueue, applied to the software of each install queue
        /// item; the queued item's version string is parsed with new Version.
        /// </summary>
        bool isInInstallQueue(string namePlusVersion)
        {
            string name;
            Version newerVersion;
            OzInstallManager.TryGetNameAndVersion(namePlusVersion, out name, out newerVersion);

            var downloads = OzInstallManager.Instance.Select().Query();
            foreach (OzInstallQueueItem iqi in downloads)
            {
                if( (iqi.Software.Name == name && new Version(iqi.Software.Version)  >= newerVersion))
                {
                    return true;
                }

                if(iqi.Software.NamePlusVersion == namePlusVersion)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Walks the queued Part downloads. It returns true at the first one for which
        /// isSameOrNewer holds; if isOlder holds first, that queued download is removed and false
        /// is returned without looking at the rest.
        /// </summary>
        public bool IsProductInDownloadQueue(string namePlusVersion)
        {
            var downloads = OzDownloadManager.Instance.Select().Query();
            foreach (OzDownloadItem download in downloads)
            {
                if(download.CallerDataID != DownloadDataID_Part)
                {
                    continue;
                }

                string namePlusVersion_download;
                download.CallerData.TryGetValue(CALLER_DATA_NAME_PLUS_VERSION, out namePlusVersion_download);
                if (isSameOrNewer(namePlusVersion, namePlusVersion_download))
                {
                    return true;
                }

                if (isOlder(namePlusVersion, namePlusVersion_download))
                {
                    OzDownloadManager.Instance.Remove(download);
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// True when both strings are equal, or when the names match and the second version is
        /// equal to or higher than the first; for example first 1.2 and second 1.3 of the same name
        /// gives true, second 1.1 gives false.
        /// </summary>
        static bool isSameOrNewer(string namePlusVersionOld, string namePlusVersionNew)
        {
            if (namePlusVersionNew == namePlusVersionOld)
            {
                return true;
            }

            string nameOld;
            Version versionOld;
            OzInstallManager.TryGetNameAndVersion(namePlusVersionOld, out nameOld, out versionOld);

            string nameNew;
            Version versionNew;
            OzInstallManager.TryGetNameAndVersion(namePlusVersionNew, out nameNew, out versionNew);

            if (nameNew != nameOld)
            {
                return false;
            }

            if (versionOld > versionNew)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only when the names match, the strings differ and the first version is lower than
        /// the second; for example first 1.2 and second 1.3 gives true.
        /// </summary>
        static bool isOlder(string namePlusVersionOld, string namePlusVersionNew)
        {
            if (namePlusVersionNew == namePlusVersionOld)
            {
                return false;
            }

            string nameOld;
            Version versionOld;
            OzInstallManager.TryGetNameAndVersion(namePlusVersionOld, out nameOld, out versionOld);

            string nameNew;
            Version versionNew;
            OzInstallManager.TryGetNameAndVersion(namePlusVersionNew, out nameNew, out versionNew);

            if (nameNew != nameOld)
            {
                return false;
            }

            if (versionOld < versionNew)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when this exact version or any newer version is already installed.
        /// </summary>
        bool isInstalledOrNewer(string namePlusVersion)
        {
            if (OzInstalledManager.Instance.IsInstalled(namePlusVersion))
            {
                return true;
            }

            if(OzInstalledManager.Instance.IsNewerVersionInstalled(namePlusVersion))
            {
                return true;
            }

            return false;
        }
        #endregion DownloadDataID_Part

        #region DownloadDataID_Product

        /// <summary>
        /// Queues a download of a product for preview with the Product tag. Unlike the install
        /// path, the URL names the exact name-plus-version, and there is no guard against
        /// duplicates or installed versions. The install flag is written with BoolToStringTrueFalse
        /// and read back with StringToBoolTrueFalse.
        /// </summary>
        public void DownloadProductForPreview(string namePlusVersion, bool installAfter = false, int progress = 100)
        {
            string url = CyneTraStrings.AppendUrlParam(Url) +
                        "a=Download&" +
                        "Content=Part&" +
                        "PartNamePlusVersion=" + CyneTraStrings.UrlEncode(namePlusVersion);

            var downloadItem = new OzDownloadItem
            {
                Url = url,
                Hint = progress.ToString() + "%",
                CallerID = ID,
                CallerDataID = DownloadDataID_Product,
                IsFileRequest = true,
            };

            downloadItem.CallerData.TryAdd(CALLER_DATA_INSTALL_AFTER_DOWNLOAD, CyneTraStrings.BoolToStringTrueFalse(installAfter));
            downloadItem.CallerData.TryAdd(CALLER_DATA_NAME_PLUS_VERSION, namePlusVersion);

            _downloadProvider.Download(downloadItem);
        }


        /// <summary>
        /// Parses the signed product from the response bytes; parse errors and exceptions from the
        /// processing that follows are caught here and logged, and the product is dropped.
        /// </summary>
        public void processDownloadedProductForPreviewItem(OzDownloadItem downloadItem)
        {
            try
            {
                OzProductSoftwareSigned product = new OzProductSoftwareSigned(downloadItem.ResponseBytes);
                if (product == null || product.Part == null)
                {
                    var msg = "Could not parse downloaded product data: " + ToString() + ". ";
                    OzLogger.Log(CombinedLogSource, LogLevel.ERROR, "Product not valid. Product dropped. " + msg);
                    return;
                }

                string str_installAfterDownload;
                downloadItem.CallerData.TryGetValue(CALLER_DATA_INSTALL_AFTER_DOWNLOAD, out str_installAfterDownload);
                var installAfterDownload = CyneTraStrings.StringToBoolTrueFalse(str_installAfterDownload);

                processDownloadedProductForPreview(product, installAfterDownload);
            }
            catch (Exception ex)
            {
                string msg = "Could not parse downloaded product data: " + ToString() + ". " + ex.Message;
                OzLogger.Log(CombinedLogSource, LogLevel.ERROR, "Product not valid. Product dropped. " + msg);
            }
        }

        /// <summary>
        /// Reports completion at 100% first, then drops the product if its signature is invalid,
        /// the certificate is required but missing or fails verification, the part is not a
        /// product, or the platform is unsupported. A product that passes is added to the local
        /// product list and, when requested, installation is asked for.
        /// </summary>
        void processDownloadedProductForPreview(OzProductSoftwareSigned productSigned, bool InstallAfterDownload)
        {
            OzLogger.Log(CombinedLogSource, LogLevel.DEBUG, "Received (p): " + productSigned + ".");
            CallOnDownloadPartForPreviewCompleted(productSigned.Part.ProductHeader.NamePlusVersion, "100%");

            OzLogger.Log(CombinedLogSource, LogLevel.DEBUG, "Checking signature of product: " + productSigned + ".");
            if (!productSigned.IsSignatureValid())
            {
                OzLogger.Log(CombinedLogSource, LogLevel.ERROR, "Product signature is not valid. Product dropped.");
                return;
            }
           
            OzLogger.Log(CombinedLogSource, LogLevel.DEBUG, "Verifying certificate of product: " + productSigned + ".");
            // A separate check for a missing certificate gives a clearer log message than a failed
            // Verify call.
            if (NeedCertificateValidation && Certificate == null)
            {
                OzLogger.Log(CombinedLogSource, LogLevel.ERROR, "Product certificate is empty. Product dropped.");
                return;
            }

            if (NeedCertificateValidation && !productSigned.Verify(Certificate, AdditionalCertificates))
            {
                OzLogger.Log(CombinedLogSource, LogLevel.ERROR, "Product certificate is not valid. Product dropped.");
                return;
            }


            OzProductSoftware software = productSigned.Part;
            if (!software.IsProduct)
            {
                OzLogger.Log(CombinedLogSource, LogLevel.Warning, "The part received as a product is not actually a product. Part dropped: " + software);
                return;
            }

            if (!CyneTraWindows.IsCurrentPlatformSupported(software.Platforms))
            {
                OzLogger.Log(CombinedLogSource, LogLevel.Warning, "The product received does not support the current operating system. Product dropped: " + software);
                return;
            }


            // The product is added to the local product list only when no entry with its
            // name-plus-version exists yet.
            updateProductList(software);

            if (InstallAfterDownload)
            {
                OzLogger.Log(CombinedLogSource, LogLevel.DEBUG, "The downloaded product is scheduled for immediate installation. " + software);
                // Called with false as the second argument, the same value addPartToInstallManager
                // passes when installAfterDownload is true.
                OzInstallReadyManager.Instance.RequestInstall(software, false);
            }
        }

        /// <summary>
        /// Returns true when the product was already available locally and nothing was added, and
        /// false after adding it.
        /// </summary>
        bool updateProductList(OzProductSoftware product)
        {
            if (isProductAvailableLocally(product.NamePlusVersion))
            {
                return true;
            }
            addProduct(product);
            return false;
        }

        /// <summary>
        /// Stamps the header with this store's name and URL before adding the product, so the
        /// product list shows where it came from.
        /// </summary>
        private void addProduct(OzProductSoftware product)
        {
            OzLogger.Log(CombinedLogSource, LogLevel.DEBUG, "Adding product to available product list: " + product + ".");

            product.ProductHeader.StoreName = Name;
            product.ProductHeader.StoreURL = Url;
            OzProductForInstallManager.Instance.Add(product);
        }

        /// <summary>
        /// Looks up the local product list by exact name-plus-version; the product counts as
        /// available when First() yields a non-null item.
        /// </summary>
        private bool isProductAvailableLocally(string namePlusVersion)
        {
            if(OzProductForInstallManager.Instance.Select().Where((x) => x.ProductHeader.NamePlusVersion == namePlusVersion).First() == null)
            {
                return false;
            }

            return true;
        }

        #endregion DownloadDataID_Product
    }
}
