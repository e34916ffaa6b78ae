/*
 * Serves the offline store from resources embedded in the offline installer executable. The
 * certificate, product list and packages are found in that assembly by resource-name suffix, and
 * the shared download logic in the base class does the rest. It is a singleton created with
 * double-checked locking, and the item's Url does not affect which resource is read.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Ozeki {

	public class OzStoreResource : OzStoreOfflineAbstract, IOzDownloadProvider {
		public const string StoreUrl = "ResourceStore";
		public const string InstallerOfflineExeName = "OzekiInstallerOffline.exe";
		public const string StoreDirName = "ResourceStore";
		private static readonly object _sync = new object();
		private static OzStoreResource _instance;

		#region Singleton

		public static OzStoreResource Instance {
			get {
				if (_instance == null) {
					lock (_sync) {
						if (_instance == null) {
							_instance = new OzStoreResource();
						}
					}
				}
				return _instance;
			}
		}
		private OzStoreResource() { }

		#endregion

		#region Download

		protected override byte[] GetPfxBytes(OzDownloadItem d) {
			byte[] pfxBytes;
			if (!tryGetFromResource(CertificateFileName, out pfxBytes)) {
				return null;
			}
			return pfxBytes;
		}

		protected override List<OzProductInfoOnOfflineStore> GetProductInfos(OzDownloadItem d) {
			byte[] infosBytes;
			if (!tryGetFromResource(ProductInfosFileName, out infosBytes)) {
				// A missing resource or a list that does not deserialize gives an empty list,
				// which the base class treats as not found.
				return new List<OzProductInfoOnOfflineStore>();
			}

			string infosStr = Encoding.UTF8.GetString(infosBytes);
			List<OzProductInfoOnOfflineStore> infos = OzSerialize.Deserialize(typeof(List<OzProductInfoOnOfflineStore>), infosStr) as List<OzProductInfoOnOfflineStore>;
			if (infos == null) {
				return new List<OzProductInfoOnOfflineStore>();
			}
			return infos;
		}

		protected override byte[] GetProductBytes(OzProductInfoOnOfflineStore info, OzDownloadItem d) {
			byte[] bytes;
			if (!tryGetFromResource(info.GetFileName(), out bytes)) {
				return null;
			}
			return bytes;
		}

		#endregion

		#region Logging

		protected override void SetupLogging() {
			M.LogSource = OzLogSource.Create("Store resource");
			OzSystemLogger.ExcludeFromSyslog(M.LogSource);
			CombinedLogSource = new OzLogSource[] { M.LogSource, OzFeatureInstaller.Instance.LogSource };
		}

		#endregion

		#region Bytes

		private bool tryGetFromResource(string resName, out byte[] resBytes) {
			resBytes = null;
			// Fails when no assembly returned by OzReflection has the offline installer as its
			// manifest module.
			Assembly installerAssembly = OzReflection.GetAssemblies().FirstOrDefault(x => x.ManifestModule.Name == InstallerOfflineExeName);
			if (installerAssembly == null) {
				return false;
			}

			string resSuffix = StoreDirName + "." + resName;
			// Matches by suffix, so 'ResourceStore.storecert.pfx' finds the resource whatever
			// namespace prefix it carries; the first match wins.
			string resWhereCertFile = installerAssembly.GetManifestResourceNames().FirstOrDefault(x => x.EndsWith(resSuffix));
			if (string.IsNullOrEmpty(resWhereCertFile)) {
				return false;
			}

			using (Stream s = installerAssembly.GetManifestResourceStream(resWhereCertFile)) {
				resBytes = new byte[s.Length];
				s.Read(resBytes, 0, resBytes.Length);
				return true;
			}
		}

		#endregion

	}

}
