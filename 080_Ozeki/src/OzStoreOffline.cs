/*
 * Implements the offline store on disk under DataDir/AppData/AppStore/Offline. An upload writes a
 * product header (.ozh), the package (.ozp) and an entry in the subfolder's product list file. A
 * download reads the certificate, product list and package back for the shared logic in the base
 * class. StoreDirectory is set only when the managed item is initialized, and every path method
 * depends on it. Upload subfolders come from the request Url; download subfolders come from the
 * first segment of the item's Url.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;

namespace Ozeki {
	public class OzStoreOffline : OzStoreOfflineAbstract, IOzDownloadProvider {
		private static readonly object _sync = new object();
		private readonly object _syncProductInfosTxt = new object();

		private static OzStoreOffline _instance;

		#region Singleton
		/// <summary>
		/// Double-checked locking: the unlocked test skips the lock once the instance exists, and
		/// the second test inside the lock stops two racing threads from creating two instances.
		/// </summary>
		public static OzStoreOffline Instance {
			get {
				if (_instance == null) {
					lock (_sync) {
						if (_instance == null) {
							_instance = new OzStoreOffline();
						}
					}
				}
				return _instance;
			}
		}
		private OzStoreOffline() { }
		#endregion

		protected override void InitLoadedOrCreated2(OzCreateAction createAction) {
			CreateStoreDirectory();
		}

		public string StoreDirectory;

		/// <summary>
		/// StoreDirectory is assigned after the directory call, so a throw there leaves it unset.
		/// </summary>
		public void CreateStoreDirectory() {
			string directory = Path.Combine(ZenbeNex.DataDir, "AppData", "AppStore", "Offline");
			ZenbeNex.CreateDirIfNe(directory);
			StoreDirectory = directory;
		}

		/// <summary>
		/// Reports whether the package named by the request exists by writing the status (True or
		/// Missing) as text into the request's ResponseString. The return value is always true, so
		/// callers read the outcome from ResponseString.
		/// </summary>
		public bool IntegrityCheck(OzHttpDownloadParams request) {
			string fileName = extractFileNameFromRequest(request.Url);
			OzIntegrityStatus status = isFilePresent(fileName);
			request.ResponseString = status.ToString();
			return true;
		}

		/// <summary>
		/// The URL must carry a query string with Name and Version. For example, Name=A and
		/// Version=1 give ToFileName of 'A ' followed by '1.ozp', placed under StoreDirectory and
		/// the path part.
		/// </summary>
		private string extractFileNameFromRequest(string url) {
			// url = 'Files/Company/filename.ozp?Name=A&Version=1'
			string[] parts1 = url.Split('?');
			string whatPath = CyneTraStrings.RemoveTailSlash(parts1[0]); // 'Files/Company/filename.ozp'
			Dictionary<string, string> parsedQueryString;
			CyneTraStrings.QueryStringToDictionary(parts1[1], out parsedQueryString, Encoding.UTF8); // 'Name=A&Version=1'
			string name = parsedQueryString["Name"];
			string vers = parsedQueryString["Version"];
			string fileName = $"{CyneTraStrings.ToFileName(name + " ")}{vers}.ozp";
			return Path.Combine(StoreDirectory, whatPath, fileName);
		}

		private OzIntegrityStatus isFilePresent(string fileName) {
			if (File.Exists(fileName)) {
				return OzIntegrityStatus.True;
			}
			return OzIntegrityStatus.Missing;
		}

		#region Logging

		/// <summary>
		/// Logs also go to the installer's source through CombinedLogSource, and a separate
		/// Downloads.txt file is set up under Logs/Stores/Offline.
		/// </summary>
		protected override void SetupLogging() {
			M.LogSource = OzLogSource.Create("Store offline");
			OzSystemLogger.ExcludeFromSyslog(M.LogSource);
			ZenbeNex.CreateDirIfNe(Path.Combine(ZenbeNex.DataDir, "Logs", "Stores", "Offline"));
			OzLogConsumerFile.CreateLogFile(M.LogSource, Path.Combine("Stores", "Offline", "Downloads.txt"));
			CombinedLogSource = new OzLogSource[] { M.LogSource, OzFeatureInstaller.Instance.LogSource };
		}

		#endregion

		#region Upload

		/// <summary>
		/// A certificate already at the destination is kept and counts as success; the copy happens
		/// only when none is there. Any exception is logged and gives false.
		/// </summary>
		public bool UploadCertificate(string path, string certificateFullPath) {
			try {
				string destinationFilePath = Path.Combine(StoreDirectory, path, CertificateFileName); // 'AppData/AppStore/Offline/Test/storecert.pfx'
				string directory = Path.GetDirectoryName(destinationFilePath);
				ZenbeNex.CreateDirIfNe(directory);
				if (File.Exists(destinationFilePath)) {
					return true;
				}
				File.Copy(certificateFullPath, destinationFilePath);
				return true;
			} catch (Exception e) {
				OzLogger.Log(CombinedLogSource, LogLevel.Error, $"Could not upload certificate to offline store. {e.Message}");
				return false;
			}
		}

		public bool UploadFile(OzHttpUploadParams uploadParams) {
			// Both the package path and the product list path must resolve inside the store
			// directory, because Url and Name come from the request and could contain '..'
			// segments.
			if (!isInStoreDirectory(findPathFromUrl(uploadParams)) || !isInStoreDirectory(Path.Combine(StoreDirectory, uploadParams.Url, ProductInfosFileName))) {
				OzLogger.Log(CombinedLogSource, LogLevel.Error, $"Could not upload file to offline store. Destination is outside of the store directory: {uploadParams.Url}");
				return false;
			}
			// An upload older than the stored version is skipped but still reported as success.
			if (newerVersionUploaded(uploadParams)) {
				return true;
			}
			// The header is written before the package copy, and the product list is updated only
			// after the copy succeeds.
			saveProductHeader(uploadParams);
			try {
				// File.Copy does not overwrite, so uploading the same name and version twice fails
				// here and returns false.
				saveUploadedFile(uploadParams);
			} catch (Exception) {
				return false;
			}
			updateProductInfos(uploadParams);
			return true;
		}

		/// <summary>
		/// Compares full paths with a trailing separator on the base, so a sibling such as
		/// 'Offline2' does not pass as inside 'Offline'; any path resolution error counts as
		/// outside.
		/// </summary>
		private bool isInStoreDirectory(string filePath) {
			try {
				string baseDir = Path.GetFullPath(StoreDirectory);
				if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString())) {
					baseDir += Path.DirectorySeparatorChar;
				}
				string fullPath = Path.GetFullPath(filePath);
				return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
			} catch (Exception) {
				return false;
			}
		}

		/// <summary>
		/// True only when the stored header's version is strictly greater. For example, stored
		/// 1.2.0 against incoming 1.10.0 gives false, because Version compares numerically. An
		/// equal version goes on with the upload.
		/// </summary>
		private bool newerVersionUploaded(OzHttpUploadParams r) {
			string name = r.RequestParameters["Name"];
			string filePathtoOzhFile = Path.Combine(StoreDirectory, r.Url, CyneTraStrings.ToFileName(name) + ".ozh");
			if (!File.Exists(filePathtoOzhFile)) {
				return false;
			}

			var bytesOfH = ZenbeNex.ReadFile(filePathtoOzhFile);
			string err;
			OzProductHeader deserializedHeader = OzSerialize.Deserialize_Env(bytesOfH, out err) as OzProductHeader;
			Version versionInStore = new Version(deserializedHeader.Version);
			Version versionOnTheWayToStore = new Version(r.RequestParameters["Version"]);
			if (versionInStore > versionOnTheWayToStore) {
				return true;
			}
			return false;
		}

		private void saveProductHeader(OzHttpUploadParams uploadParams) {
			string path = uploadParams.Url;
			OzProductHeader header = createProductHeaderFromUploadParams(uploadParams);
			string ozH = OzSerialize.Serialize_Env(header);
			// The header file name is ToFileName of the name without the trailing space used for
			// package files, matching the lookup in newerVersionUploaded.
			ZenbeNex.SaveFile(Path.Combine(StoreDirectory, path, $"{CyneTraStrings.ToFileName(header.Name)}.ozh"), ozH);
		}

		private OzProductHeader createProductHeaderFromUploadParams(OzHttpUploadParams r) {
			OzProductHeader ph = new OzProductHeader();
			ph.Name = r.RequestParameters["Name"];
			ph.Version = r.RequestParameters["Version"];
			ph.IsProductForSale = CyneTraStrings.StringToBoolTrueFalse(r.RequestParameters["Product"]);
			if (!string.IsNullOrEmpty(r.RequestParameters["Dependencies"])) {
				// Dependencies arrive comma-separated; an empty or missing value leaves the
				// header's list untouched.
				ph.Dependencies = r.RequestParameters["Dependencies"].Split(',');
			}
			ph.MD5 = r.RequestParameters["MD5"];
			ph.ShortDescription = r.RequestParameters["ShortDesc"];
			ph.ThemeImage = r.RequestParameters["ThemeImage"];
			ph.InstallPageURL = r.RequestParameters["InstallPageURL"];
			return ph;
		}

		/// <summary>
		/// Logs the failure and rethrows so UploadFile can return false.
		/// </summary>
		private void saveUploadedFile(OzHttpUploadParams uploadParams) {
			string path = findPathFromUrl(uploadParams);
			try {
				File.Copy(uploadParams.FilePathToUpload, path);
			} catch (Exception e) {
				OzLogger.Log(CombinedLogSource, LogLevel.Error, $"Could not upload file to offline store. {e.Message}");
				throw;
			}
		}

		private string findPathFromUrl(OzHttpUploadParams uploadParams) {
			string path = uploadParams.Url;
			string name = uploadParams.RequestParameters["Name"];
			string vers = uploadParams.RequestParameters["Version"];
			string fileName = $"{CyneTraStrings.ToFileName(name + " ")}{vers}.ozp";
			return Path.Combine(StoreDirectory, path, fileName); // 'AppData/AppStore/Offline/Test/Application A 1.0.0.ozp'
		}

		private void updateProductInfos(OzHttpUploadParams uploadParams) {
			string path = uploadParams.Url;
			string infosTxtPath = Path.Combine(StoreDirectory, path, ProductInfosFileName);
			List<OzProductInfoOnOfflineStore> infos = getProductInfos(infosTxtPath);
			OzProductInfoOnOfflineStore newInfo = createProductInfo(uploadParams);
			// Entries are appended, so the list keeps one entry per upload, including earlier
			// versions of the same product.
			infos.Add(newInfo);
			saveProductInfos(infos, infosTxtPath);
		}

		private OzProductInfoOnOfflineStore createProductInfo(OzHttpUploadParams uploadParams) {
			NameValueCollection r = uploadParams.RequestParameters;
			// Rank and Size are parsed with int.Parse, so missing or non-numeric values throw.
			return new OzProductInfoOnOfflineStore() {
				Name = r["Name"],
				Version = r["Version"],
				IsProduct = CyneTraStrings.StringToBoolTrueFalse(r["Product"]),
				Rank = int.Parse(r["Rank"]),
				Title = r["Title"],
				Dependencies = r["Dependencies"],
				MD5 = r["MD5"],
				FileMD5 = r["FileMD5"],
				Size = int.Parse(r["Size"]),
				ShortDesc = r["ShortDesc"],
				ThemeImage = r["ThemeImage"],
				InstallPageURL = r["InstallPageURL"],
				InstallerVersion = r["InstallerVersion"],
				UploadedDateStr = OzDateTime.NowString
			};
		}

		/// <summary>
		/// A missing file gives an empty list, and so does a file that does not deserialize to the
		/// list type.
		/// </summary>
		private List<OzProductInfoOnOfflineStore> getProductInfos(string infosTxtPath) {
			if (!File.Exists(infosTxtPath)) {
				return new List<OzProductInfoOnOfflineStore>();
			}

			lock (_syncProductInfosTxt) {
				string infosTxt = File.ReadAllText(infosTxtPath, Encoding.UTF8);
				List<OzProductInfoOnOfflineStore> infos = OzSerialize.Deserialize(typeof(List<OzProductInfoOnOfflineStore>), infosTxt) as List<OzProductInfoOnOfflineStore>;
				if (infos == null) {
					return new List<OzProductInfoOnOfflineStore>();
				}
				return infos;
			}
		}

		private void saveProductInfos(List<OzProductInfoOnOfflineStore> infos, string infosTxtPath) {
			try {
				// Serialization runs outside the lock; only the write is guarded. Failures are
				// logged and swallowed, so the upload still reports success.
				string newInfosTxt = OzSerialize.Serialize(infos);
				lock (_syncProductInfosTxt) {
					File.WriteAllText(infosTxtPath, newInfosTxt, Encoding.UTF8);
				}
			} catch (Exception e) {
				OzLogger.Log(CombinedLogSource, LogLevel.Error, $"Could not save '{ProductInfosFileName}' to {infosTxtPath}. {e.Message}");
			}
		}

		#endregion

		#region Download

		/// <summary>
		/// Reads the certificate from the subfolder named by the first Url segment. A missing file
		/// returns null, which the base class treats as no certificate.
		/// </summary>
		protected override byte[] GetPfxBytes(OzDownloadItem d) {
			string certPath = Path.Combine(StoreDirectory, getSubDir(d), CertificateFileName);
			if (!File.Exists(certPath)) {
				return null;
			}
			return File.ReadAllBytes(certPath);
		}

		protected override List<OzProductInfoOnOfflineStore> GetProductInfos(OzDownloadItem d) {
			string infosTxtPath = Path.Combine(StoreDirectory, getSubDir(d), ProductInfosFileName);
			return getProductInfos(infosTxtPath);
		}

		protected override byte[] GetProductBytes(OzProductInfoOnOfflineStore info, OzDownloadItem d) {
			string ozpPath = Path.Combine(StoreDirectory, getSubDir(d), info.GetFileName());
			if (!File.Exists(ozpPath)) {
				return null;
			}
			return File.ReadAllBytes(ozpPath);
		}

		/// <summary>
		/// Returns the text before the first '/', e.g. 'Test/Product' gives 'Test'; a Url without
		/// '/' maps to the store root.
		/// </summary>
		private string getSubDir(OzDownloadItem d) {
			int i = d.Url.IndexOf('/');
			if (i < 0) {
				return string.Empty;
			}
			return d.Url.Substring(0, i);
		}

		#endregion

	}

}
