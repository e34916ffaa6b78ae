/*
 * Shared logic for stores that serve content from local data. Download tries byte content first,
 * then string content, and raises started, complete or failed events. The item's CallerDataID
 * picks the content: 'Product' or 'Part' returns a package, 'Certificate' a JSON array of PEM
 * certificates, and 'Partlist' a JSON list of product summaries. Subclasses supply the raw bytes
 * and the product list through the three abstract methods, and may override SetupLogging and
 * InitLoadedOrCreated2.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Ozeki {
	public abstract class OzStoreOfflineAbstract : OzManagedItem, IOzDownloadProvider {

		public const string ProductInfosFileName = "productinfos.txt";
		public const string CertificateFileName = "storecert.pfx";

		protected OzLogSource[] CombinedLogSource;

		#region abstract
		protected abstract byte[] GetPfxBytes(OzDownloadItem d);
		protected abstract byte[] GetProductBytes(OzProductInfoOnOfflineStore info, OzDownloadItem d);
		protected abstract List<OzProductInfoOnOfflineStore> GetProductInfos(OzDownloadItem d);
		#endregion

		/// <summary>
		/// Sealed so logging is always set up before subclass initialization, which lets the
		/// subclass step log through CombinedLogSource.
		/// </summary>
		protected sealed override void InitLoadedOrCreated(OzCreateAction createAction) {
			SetupLogging();
			InitLoadedOrCreated2(createAction);
		}

		protected virtual void InitLoadedOrCreated2(OzCreateAction createAction) { }

		#region Download

		private bool getCertificate(OzDownloadItem d, out string response) {
			response = string.Empty;
			// Only certificate requests are answered here; other IDs fall through to the next
			// handler.
			if (d.CallerDataID != "Certificate") {
				return false;
			}

			byte[] pfxBytes = GetPfxBytes(d);
			X509Certificate2Collection certColl = getCertificateCollection(pfxBytes);
			if (certColl == null || certColl.Count == 0) {
				return false;
			}

			string certCollStr = serializeCertCollection(certColl);
			if (string.IsNullOrEmpty(certCollStr)) {
				return false;
			}

			response = certCollStr;
			return true;
		}

		/// <summary>
		/// Null bytes or an import error give null; an import error is also logged.
		/// </summary>
		private X509Certificate2Collection getCertificateCollection(byte[] pfxBytes) {
			if (pfxBytes == null) {
				return null;
			}

			try {
				X509Certificate2Collection certColl = new X509Certificate2Collection();
				certColl.Import(pfxBytes);
				return certColl;
			} catch (Exception e) {
				OzLogger.Log(CombinedLogSource, LogLevel.Error, $"Could not import certificate. {e.Message}");
				return null;
			}
		}

		private string serializeCertCollection(X509Certificate2Collection certColl) {
			if (certColl == null) {
				return string.Empty;
			}

			List<string> collToSend = new List<string>(certColl.Count);
			foreach (X509Certificate2 item in certColl) {
				string certInStr = OzProductSoftwareSigned.ExportToPEM_Str(item);
				collToSend.Add(certInStr);
			}
			// Each certificate is exported as PEM text, and the array is sent as a JSON string.
			string collStr = OzSerialize.SerializeJsonToString(collToSend.ToArray());
			return collStr;
		}

		public void Download(OzDownloadItem d) {
			CallOnDownloadStarted(d);
			// Byte content is checked first. A product request that is not a file request finds no
			// handler and fails.
			if (getBytesContent(d, out byte[] bytes)) {
				d.ResponseBytes = bytes;
				CallOnDownloadComplete(d);
				return;
			}
			if (getStringContent(d, out string str)) {
				d.ResponseString = str;
				CallOnDownloadComplete(d);
				return;
			}
			CallOnDownloadFailed(d, "Could not find requested content.");
		}

		private bool getStringContent(OzDownloadItem d, out string response) {
			if (getCertificate(d, out response)) {
				return true;
			}
			if (getPartList(d, out response)) {
				return true;
			}
			return false;
		}

		private bool getBytesContent(OzDownloadItem d, out byte[] response) {
			response = null;
			if (!d.IsFileRequest) {
				return false;
			}

			if (getPart(d, out response)) {
				return true;
			}
			return false;
		}

		#region Download events

		public event EventHandler<OzEventArgs<OzDownloadItem>> OnDownloadStarted;
		public void CallOnDownloadStarted(OzDownloadItem downloadItem) {
			OnDownloadStarted.Raise(this, new OzEventArgs<OzDownloadItem>(downloadItem));
		}

		public event EventHandler<OzEventArgs<OzDownloadItem>> OnDownloadComplete;
		public void CallOnDownloadComplete(OzDownloadItem downloadItem) {
			OnDownloadComplete.Raise(this, new OzEventArgs<OzDownloadItem>(downloadItem));
		}

		public event EventHandler<OzEventArgs<OzDownloadItem, string>> OnDownloadFailed;
		public void CallOnDownloadFailed(OzDownloadItem part, string errorMessage) {
			OzLogger.Log(CombinedLogSource, LogLevel.Error, $"Download failed ({errorMessage}): {part.Url}");
			OnDownloadFailed.Raise(this, new OzEventArgs<OzDownloadItem, string>(part, errorMessage));
		}

		#endregion

		#endregion

		protected virtual void SetupLogging() {
			M.LogSource = OzLogSource.Create("Store offline abstract");
			OzSystemLogger.ExcludeFromSyslog(M.LogSource);
			CombinedLogSource = new OzLogSource[] { M.LogSource };
		}

		private bool getPart(OzDownloadItem d, out byte[] response) {
			response = null;
			// Needs the NamePlusVersion entry in CallerData; only the parsed name selects the
			// package.
			if (d.CallerDataID != "Product" && d.CallerDataID != "Part") {
				return false;
			}

			string nameAndVersion;
			if (!d.CallerData.TryGetValue("NamePlusVersion", out nameAndVersion)) {
				return false;
			}

			string name;
			Version vers;
			if (!OzInstallManager.TryGetNameAndVersion(nameAndVersion, out name, out vers)) {
				return false;
			}

			List<OzProductInfoOnOfflineStore> productInfos = GetProductInfos(d);
			if (productInfos.Count == 0) {
				return false;
			}

			// Among entries with that name the highest version wins, e.g. 1.10.0 over 1.2.0, since
			// Version compares numeric parts. A Version string in the list that cannot be parsed
			// throws here.
			OzProductInfoOnOfflineStore info = productInfos.Where(x => x.Name == name).OrderByDescending(x => new Version(x.Version)).FirstOrDefault();
			if (info == null) {
				return false;
			}

			response = GetProductBytes(info, d);
			// A listed product whose file is missing gives null and so false.
			return response != null;
		}

		private bool getPartList(OzDownloadItem d, out string response) {
			response = string.Empty;
			if (d.CallerDataID != "Partlist") {
				return false;
			}

			List<OzProductInfoOnOfflineStore> productInfos = GetProductInfos(d);
			// An empty product list counts as not found rather than as an empty JSON list.
			if (productInfos.Count == 0) {
				return false;
			}

			string productInfosTxtStr = OzSerialize.SerializeJsonToString(productInfos.Select(x => createProductInfoOnStoreServer(x)).ToList());
			if (string.IsNullOrEmpty(productInfosTxtStr)) {
				return false;
			}

			response = productInfosTxtStr;
			return true;
		}

		/// <summary>
		/// Copies only the fields the store server format shares; FileMD5, InstallerVersion and the
		/// upload date are not passed on.
		/// </summary>
		private OzProductInfoOnStoreServer createProductInfoOnStoreServer(OzProductInfoOnOfflineStore info) {
			OzProductInfoOnStoreServer pi = new OzProductInfoOnStoreServer();
			pi.Name = info.Name;
			pi.Version = info.Version;
			pi.MD5 = info.MD5;
			pi.Size = info.Size;
			pi.Product = info.IsProduct;
			pi.Rank = info.Rank;
			pi.Title = info.Title;
			pi.Dependencies = info.Dependencies;
			pi.ThemeImage = info.ThemeImage;
			pi.ShortDesc = info.ShortDesc;
			pi.InstallPageURL = info.InstallPageURL;
			return pi;
		}

	}

}
