/*
 * Tracks network interfaces for the system information view. Init rebuilds the device list from
 * OzNetworkInterfaceManager, sorted by connection status, and skips loopback and tunnel interfaces
 * and those reporting speed -1. It then attaches to the shared timer, which calls Update on every
 * device once per tick.
 */
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace Ozeki
{
	public static class OzSystemInformationManager_Ethernet
	{
		private static readonly object _sync = new object();
		private static List<OzSystemInformationManager_EthernetDevice> InterFaces;
		private static bool flag = false;

		static OzSystemInformationManager_Ethernet()
		{
			InterFaces = new List<OzSystemInformationManager_EthernetDevice>();
		}

		/// <summary>
		/// Returns the live list itself, not a copy. The lock covers only the read of the
		/// reference.
		/// </summary>
		public static List<OzSystemInformationManager_EthernetDevice> GetInterfaces()
		{
			lock (_sync)
			{
				return InterFaces;
			}
		}

		public static void Init()
		{
			lock (_sync)
			{
				InterFaces.Clear();

				var naics = OzNetworkInterfaceManager.Instance.Select().Query().OrderBy(x => x.ConnectionStatus).ToList();
				foreach (var Interface in naics)
				{
					if (Interface.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback &&
						Interface.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Tunnel &&
						Interface.Speed != -1)
					{
						InterFaces.Add(new OzSystemInformationManager_EthernetDevice(Interface));
					}
				}

				// Detaching before attaching means a repeated Init leaves one handler, not two.
				OzSystemInformationManager.Timer.Elapsed -= CallOnUpdate;
				OzSystemInformationManager.Timer.Elapsed += CallOnUpdate;
			}
		}

		public static void Stop()
		{
			if (OzSystemInformationManager.Timer != null)
				OzSystemInformationManager.Timer.Elapsed -= CallOnUpdate;
		}

		private static void CallOnUpdate(object sender, ElapsedEventArgs e)
		{
			if (flag) return;
			flag = true;

			// Iterates without taking _sync; the flag only skips a tick that overlaps a running
			// one.
			foreach (var InterFace in InterFaces)
			{
				InterFace.Update();
			}

			flag = false;
		}
	}
}
