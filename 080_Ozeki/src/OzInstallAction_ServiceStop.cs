/*
 * An install action that stops the configured service if it is installed and has no reverse step.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzInstallAction_ServiceStop", Namespace = "Ozeki")]
	public class OzInstallAction_ServiceStop : OzInstallAction_Service
	{
		protected override void DoInstall()
		{
			// Without a provider instance, the action logs an error and returns before building
			// the service description.
			if (OzServiceProvider.Instance == null)
			{
				OzLogger.Log(M.LogSource, LogLevel.Error, "Couldn't install service. The service manager is not installed. Service name: " + ServiceName);
				return;
			}

			OzLogger.Log(M.LogSource, LogLevel.Info, "Stopping service: " + ServiceName);

			var service = GetService();

			// An uninstalled service needs no stopping, so the action returns without an error.
			bool serviceInstalled = OzServiceProvider.Instance.IsInstalled(service);
			if (serviceInstalled == false)
				return;

			var result = OzServiceProvider.Instance.TryStop(service);
			if (result == true)
				return;

			OzLogger.Log(M.LogSource, LogLevel.Error, "Couldn't stop service: " + ServiceName);
		}

		/// <summary>
		/// Always true, marking this action as having nothing to undo. The value is also
		/// serialized.
		/// </summary>
		[DataMember]
		public override bool UninstallDisabled
		{
			get
			{
				return true;
			}
		}

		public override string ToString()
		{
			return "Stop service: " + ServiceName;
		}
	}
}
