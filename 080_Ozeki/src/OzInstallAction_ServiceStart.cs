/*
 * An install action that starts the configured service on install and stops it on uninstall. It
 * logs an error whenever the provider call fails.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzInstallAction_ServiceStart", Namespace = "Ozeki")]
	public class OzInstallAction_ServiceStart : OzInstallAction_Service
	{
		protected override void DoInstall()
		{
			OzLogger.Log(M.LogSource, LogLevel.Info, "Starting service: " + ServiceName);

			var service = GetService();

			// Start is attempted without checking IsInstalled, whereas the uninstall path skips an
			// absent service silently.
			var result = OzServiceProvider.Instance.TryStart(service);
			if (result == true)
				return;

			OzLogger.Log(M.LogSource, LogLevel.Error, "Couldn't start service: " + ServiceName);
		}

		protected override void DoUninstall()
		{
			OzLogger.Log(M.LogSource, LogLevel.Info, "Stopping service: " + ServiceName);

			var service = GetService();

			// A service that is not installed is treated as already stopped, and no error is
			// logged.
			bool serviceInstalled = OzServiceProvider.Instance.IsInstalled(service);
			if (serviceInstalled == false)
				return;

			var result = OzServiceProvider.Instance.TryStop(service);
			if (result == true)
				return;

			OzLogger.Log(M.LogSource, LogLevel.Error, "Couldn't start service: " + ServiceName);
		}

		public override string ToString()
		{
			return "Start service: " + ServiceName;
		}
	}
}
