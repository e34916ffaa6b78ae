/*
 * An install action that creates the configured registry key when needed and writes each listed
 * value with its declared registry type. Values marked as paths are expanded first. Uninstalling
 * deletes the same values. Both directions do nothing when the bitness flags exclude the current
 * system.
 */
using Microsoft.Win32;
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	[DataContract(Name = "OzInstallAction_RegistryKeyCreate", Namespace = "Ozeki")]
	public class OzInstallAction_RegistryKeyCreate : OzInstallAction_RegistryKey
	{
		protected override void DoInstall()
		{
			if (ShouldExecute() == false)
				return;

			OzLogger.Log(M.LogSource, LogLevel.Info, "Creating registry key: " + RegKey);

			RegistryKey baseKey;
			string subKey;
			if (TryBuildRegistryKey(out baseKey, out subKey) == false)
				return;

			// CreateSubKey also opens a key that already exists. In that case listed values are
			// overwritten and any other values are kept.
			var oSubKey = baseKey.CreateSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);

			foreach (var value in Values)
			{
				var valueEvaluated = evaluateIfPath(value);

				oSubKey.SetValue(value.Name, valueEvaluated, value.RegistryValueType);
			}

			oSubKey.Close();
		}

		/// <summary>
		/// Only an OzPath value that holds a string goes through PathEvaluator. Every other value,
		/// including a non-string OzPath value, is written unchanged.
		/// </summary>
		private object evaluateIfPath(OzRegValue regValue)
		{
			if (regValue.ValueType != OzRegValue.OzRegValType.OzPath)
				return regValue.Value;

			var val = regValue.Value as string;
			if (val == null)
				return regValue.Value;

			return PathEvaluator(val);
		}

		protected override void DoUninstall()
		{
			if (ShouldExecute() == false)
				return;

			DeleteRegistryKey();
		}

		public override string ToString()
		{
			return "Create registry key: " + RegKey;
		}
	}
}
