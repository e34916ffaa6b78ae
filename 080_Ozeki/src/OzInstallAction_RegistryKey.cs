/*
 * Base class for install actions that touch the values of one registry key, which is given as a
 * single path string. TryBuildRegistryKey splits that path into a hive name and a subkey and maps
 * the hive to the matching Registry root. If either step fails, it logs an error and returns
 * false. DeleteRegistryKey uses it to remove each listed value from an existing key and leaves the
 * key itself in place. ShouldExecute is left to subclasses, which call it to skip work based on
 * the operating system's bitness.
 */
using Microsoft.Win32;
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzInstallAction_RegistryKey", Namespace = "Ozeki")]
	[KnownType(typeof(OzInstallAction_RegistryKeyCreate))]
	[KnownType(typeof(OzInstallAction_RegistryKeyDelete))]
    public abstract class OzInstallAction_RegistryKey : OzInstallAction
	{
		#region public fields + properties
		/// <summary>
		/// key format: HKEY_CURRENT_USER\\Software\\MyCompany"
		/// </summary>
		[DataMember]
		public string RegKey;

		/// <summary>
		/// The values to write or delete, each with its own name and registry type.
		/// </summary>
		[DataMember]
		public OzRegValue[] Values;

		/// <summary>
		/// These flags restrict the action to one bitness of operating system. If neither is set,
		/// the action runs everywhere.
		/// </summary>
		[DataMember]
        public bool ExecuteOnlyX86;

        [DataMember]
        public bool ExecuteOnlyX64;
		#endregion public fields + properties

		#region constructors
		public OzInstallAction_RegistryKey()
		{
		}
		#endregion constructors

		/// <summary>
		/// Removes only the listed values and does not delete the key. It does not check
		/// ShouldExecute, so callers must do that first.
		/// </summary>
		protected void DeleteRegistryKey()
		{
			OzLogger.Log(M.LogSource, LogLevel.Info, "Deleting registry key: " + RegKey);

			RegistryKey baseKey;
			string subKey;
			if (TryBuildRegistryKey(out baseKey, out subKey) == false)
				return;

			// Opening with ReadWriteSubTree gives the write access that DeleteValue needs. A
			// missing key returns null and counts as nothing to delete.
			var oSubKey = baseKey.OpenSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
			if (oSubKey == null)
				return;

			foreach (var value in Values)
			{
				// Passing false makes an already absent value a no-op instead of an exception.
				oSubKey.DeleteValue(value.Name, false);
			}

			oSubKey.Close();
		}

		/// <summary>
		/// On failure, both out values are null and an error has already been logged, so callers
		/// just return.
		/// </summary>
		protected bool TryBuildRegistryKey(out RegistryKey baseKey, out string subKey)
		{
			baseKey = null;
			subKey = null;

			// The limit of two keeps later backslashes in the subkey.
			// HKEY_CURRENT_USER\Software\A\B gives the hive HKEY_CURRENT_USER and the subkey
			// Software\A\B, while a string with no backslash yields one part and fails.
			var parts = RegKey.Split(new char[] { '\\' }, 2, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length < 2)
			{
				OzLogger.Log(M.LogSource, LogLevel.Error, "Invalid registry key: " + RegKey);
				return false;
			}

			if (tryGetBaseKey(parts[0], out baseKey) == false)
			{
				OzLogger.Log(M.LogSource, LogLevel.Error, "Could not determine base registry key: " + parts[0]);
				return false;
			}

			subKey = parts[1];

			return true;
		}

        /// <summary>
        /// If both flags are set, one of the two bitness checks always matches, so the action runs
        /// on any system.
        /// </summary>
        protected bool ShouldExecute()
        {
            if ((!ExecuteOnlyX64) && (!ExecuteOnlyX86))
                return true;
            if ((ExecuteOnlyX64) && (Environment.Is64BitOperatingSystem))
                return true;
            if ((ExecuteOnlyX86) && (!Environment.Is64BitOperatingSystem))
                return true;
            return false;
        }

        /// <summary>
        /// Hive names are compared case-insensitively and only in their full form. Short forms such
        /// as HKCU fall to default and fail.
        /// </summary>
        private bool tryGetBaseKey(string baseKeyStr, out RegistryKey baseKey)
		{
			switch (baseKeyStr.ToUpperInvariant())
			{
				case "HKEY_CLASSES_ROOT":
					baseKey = Registry.ClassesRoot;
					return true;

				case "HKEY_CURRENT_CONFIG":
					baseKey = Registry.CurrentConfig;
					return true;

				case "HKEY_CURRENT_USER":
					baseKey = Registry.CurrentUser;
					return true;

				case "HKEY_LOCAL_MACHINE":
					baseKey = Registry.LocalMachine;
					return true;

				case "HKEY_USERS":
					baseKey = Registry.Users;
					return true;
				default:
					baseKey = null;
					return false;
			}
		}
	}
}
