/*
 * An install action that installs or updates the configured service on install and removes it on
 * uninstall. Each direction logs an error when the provider reports failure.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
	[DataContract(Name = "OzInstallAction_ServiceRegister", Namespace = "Ozeki")]
	public class OzInstallAction_ServiceRegister : OzInstallAction_Service
	{
		protected override void DoInstall()
		{
			OzLogger.Log(M.LogSource, LogLevel.Info, "Installing service: " + ServiceName);

			var winService = GetService();

			// A false result is only logged, and DoInstall returns normally.
			var result = OzServiceProvider.Instance.TryInstallOrUpdateService(winService);
			if (result == true)
				return;

			OzLogger.Log(M.LogSource, LogLevel.Error, "Couldn't install/update service: " + ServiceName);
		}

		protected override void DoUninstall()
		{
			OzLogger.Log(M.LogSource, LogLevel.Info, "Deleting service: " + ServiceName);

			var winService = GetService();

			// No IsInstalled check comes first, so an absent service still reaches TryUninstall
			// and may produce the error log.
			var result = OzServiceProvider.Instance.TryUninstall(winService);
			if (result == true)
				return;

			OzLogger.Log(M.LogSource, LogLevel.Error, "Couldn't delete service: " + ServiceName);
		}

		public override string ToString()
		{
			return "Register service: " + ServiceName;
		}
	}
}
