/*
 * Install action that makes a program start with Windows by writing a value under the machine-wide
 * Run registry key, and that removes the value on uninstall. The value name is ProgramName. The
 * data is the quoted full path followed by the parameters. The path is built from FilePathPrefix
 * and FilePath and then expanded by PathEvaluator.
 */
using System.IO;
using System.Runtime.Serialization;

using Microsoft.Win32; // For the registry dll reference

namespace Ozeki {

	[DataContract(Name = "OzInstallAction_RunProgramAtStartup", Namespace = "Ozeki")]
	public class OzInstallAction_RunProgramAtStartup : OzInstallAction {

		/// <summary>
		/// Must be unique, as this is used for the registry key to run this program from
		/// </summary>
		[DataMember]
		public string ProgramName;

		/// <summary>
		/// This value is prepended to FilePath.
		/// Use '%OZEKI%' for the Ozeki directory.
		/// </summary>
		[DataMember]
		public string FilePathPrefix;
		/// <summary>
		/// The full path to the file
		/// </summary>
		[DataMember]
		public string FilePath;
		/// <summary>
		/// Optional program parameters
		/// </summary>
		[DataMember]
		public string[] Params;

		public OzInstallAction_RunProgramAtStartup() {
			// The default prefix places FilePath relative to the Ozeki directory.
			FilePathPrefix = "%OZEKI%";
		}

		protected override void DoInstall() {
			string fullFilePath = getFullFilePath();
			OzLogger.Log(M.LogSource, LogLevel.Info, $"Making program run at startup: {ProgramName} ({fullFilePath})");
			RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
			// Parameters are joined with single spaces after a leading space, e.g. Params
			// {"-a","-b"} gives the data "<path>" -a -b; a null Params adds nothing.
			string parameters = Params == null ? string.Empty : " " + string.Join(" ", Params);
			rk.SetValue(ProgramName, "\"" + fullFilePath + "\"" + parameters, RegistryValueKind.String);
			rk.Close();
		}

		protected override void DoUninstall() {
			string fullFilePath = getFullFilePath();
			OzLogger.Log(M.LogSource, LogLevel.Info, $"Removing program from startup: {ProgramName} ({fullFilePath})");
			RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
			// Missing values are ignored, so uninstalling twice does not throw.
			rk.DeleteValue(ProgramName, throwOnMissingValue: false);
			rk.Close();
		}

		/// <summary>
		/// Handles the '%OZEKI%'
		/// </summary>
		/// <returns>Full path to the program with all variables evaluated</returns>
		private string getFullFilePath() {
			// Path.Combine returns FilePath unchanged when it is rooted, which drops the prefix.
			string full = Path.Combine(FilePathPrefix, FilePath);
			full = PathEvaluator.Invoke(full);
			return full;
		}

		public override string GetMD5() {
			// Fields are concatenated without separators, so the hash changes whenever any of them
			// changes.
			string strParams = Params == null ? "" : string.Join("", Params);
			return OzMD5.CalculateMD5(ProgramName + FilePathPrefix + FilePath + strParams);
		}

		public override string ToString() {
			return $"Make program run at startup: {ProgramName}";
		}

	}

}
