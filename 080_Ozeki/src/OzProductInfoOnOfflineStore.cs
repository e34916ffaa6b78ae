/*
 * Describes one package kept in an offline store, as listed in its product list file, and derives
 * the package file name from the name and version.
 */
using System.Runtime.Serialization;

namespace Ozeki {

	[DataContract(Name = "OzProductInfoOnOfflineStore", Namespace = "Ozeki")]
	public class OzProductInfoOnOfflineStore {
		[DataMember] public string Name { get; set; }
		[DataMember] public string Version { get; set; }
		[DataMember] public bool IsProduct { get; set; }
		[DataMember] public int Rank { get; set; }
		[DataMember] public string Title { get; set; }
		[DataMember] public string Dependencies { get; set; }
		[DataMember] public string MD5 { get; set; }
		[DataMember] public string FileMD5 { get; set; }
		[DataMember] public int Size { get; set; }
		[DataMember] public string ShortDesc { get; set; }
		[DataMember] public string ThemeImage { get; set; }
		[DataMember] public string InstallPageURL { get; set; }
		[DataMember] public string InstallerVersion { get; set; }
		[DataMember] public string UploadedDateStr { get; set; } // OzDateTime.NowString

		public string GetFileName() {
			// The name plus a trailing space goes through ToFileName before the version is
			// appended. This matches the names the offline store writes on upload, so both sides
			// agree on the file.
			return $"{CyneTraStrings.ToFileName(Name + " ")}{Version}.ozp";
		}
	}

}
