/*
 * An install action that removes the configured service on install, skipping it when it is not
 * installed, and that has nothing to undo.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
	[DataContract(Name = "OzInstallAction_ServiceUnregister", Namespace = "Ozeki")]
	public class OzInstallAction_ServiceUnregister : OzInstallAction_Service
	{
		protected override void DoInstall()
		{
			OzLogger.Log(M.LogSource, LogLevel.Info, "Deleting service: " + ServiceName);

			var service = GetService();

			// Checking first keeps an already absent service from producing an error log.
			var serviceInstalled = OzServiceProvider.Instance.IsInstalled(service);
			if (serviceInstalled == false)
				return;

			var result = OzServiceProvider.Instance.TryUninstall(service);
			if (result == true)
				return;

			OzLogger.Log(M.LogSource, LogLevel.Error, "Couldn't delete service: " + ServiceName);
		}

		/// <summary>
		/// Always true, so this action reports no uninstall step. The value is also serialized as a
		/// data member.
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
			return "Unregister service: " + ServiceName;
		}
	}
}
