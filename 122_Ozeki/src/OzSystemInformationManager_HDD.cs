/*
 * Keeps the list of ready drives for the system information view, leaving out volumes labelled
 * "System Reserved". Init creates the list, subscribes to the provider's drive-change event and
 * the shared timer, and builds the list. Timer ticks refresh the devices only on every 60th tick.
 * The list is rebuilt, and OnDevicesChanged raised, when the provider reports a change, when a
 * device raises OnException, or when a refresh throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace Ozeki
{
	public static class OzSystemInformationManager_Hdd
	{
		public static event EventHandler<EventArgs> OnDevicesChanged;

		/// <summary>
		/// Starts at 60 so the first tick refreshes at once; after that, a refresh happens every 60
		/// ticks.
		/// </summary>
		private static int count = 60;
		private static bool flag = false;

		public static List<OzSystemInformationManager_HddDevice> Devices { get; private set; }

		public static void Init()
		{
			Devices = new List<OzSystemInformationManager_HddDevice>();
			OzHDDInformationProvider.Instance.OnDriverChanged += CallOnDriversChanged;
			OzSystemInformationManager.Timer.Elapsed += CallOnUpdate;
			SetHddInformation();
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
			try
			{
				if (count == 60)
				{
					count = 0;

					List<OzSystemInformationManager_HddDevice> devices;

					// Copies under the lock so devices update without holding it while a rebuild
					// may be replacing the list.
					lock (Devices)
					{
						devices = Devices.ToList();
					}

					foreach (var device in devices)
					{
						device.Update();
					}
				}

				count++;
			}
			catch (InvalidOperationException) { DrivesChanged(); }
			finally { flag = false; }
		}
		private static void CallOnDevicesChanged() => OnDevicesChanged.Raise(OzHDDInformationProvider.Instance, EventArgs.Empty);

		private static void CallOnDriversChanged(object sender, EventArgs e) => DrivesChanged();

		/// <summary>
		/// Detaches each device's handler before clearing, so discarded devices no longer trigger
		/// rebuilds. The list is then rebuilt outside the lock, with numbering restarting at zero.
		/// </summary>
		private static void DrivesChanged()
		{
			lock (Devices)
			{
				foreach (var device in Devices)
				{
					device.OnException -= Device_OnException;
				}
				Devices.Clear();
			}
			SetHddInformation();
			CallOnDevicesChanged();
		}

		private static void SetHddInformation()
		{
			// Counts only drives that were added, so numbering has no gaps. If C is ready, D is
			// not and E is ready, they show as Disk 0 (C:) and Disk 1 (E:).
			int Index = 0;

			var drivers = OzHDDInformationProvider.Instance.GetDriveInfos();

			for (int i = 0; i < drivers.Count; i++)
			{
				// A drive that throws while being read is skipped, and the rest are still added.
				try
				{

					var info = drivers[i];

					if (info.IsReady)
					{
						if (info.VolumeLabel != "System Reserved")
						{
							var device = new OzSystemInformationManager_HddDevice(info, Index);
							device.OnException += Device_OnException;
							lock (Devices)
							{
								Devices.Add(device);
							}
							Index++;
						}

					}
				}
				catch { continue; }
			}
		}
		private static void Device_OnException(object sender, EventArgs e)
		{
			DrivesChanged();
		}
	}
}
