/*
 * Owns the one-second timer shared by the CPU, RAM, Ethernet and HDD samplers, each of which
 * subscribes its own handler to Elapsed. Init returns at once and does the setup on a new thread.
 * That thread creates and starts the timer first, because each sampler's Init attaches to it.
 * SystemInforamationManagerStarted becomes true only if every sampler initialized without
 * throwing.
 */
using System.Threading;
using System.Timers;

namespace Ozeki
{
	public static class OzSystemInformationManager
	{
		/// <summary>
		/// Reset to false at the start of Init, and set to true only when the background setup
		/// finishes without an exception.
		/// </summary>
		public static bool SystemInforamationManagerStarted = false;

		public static System.Timers.Timer Timer;
		public static int ChartMaxCount { get; private set; }


		public static void Init()
		{
			SystemInforamationManagerStarted = false;
			var th = new Thread(InitInThread);
			th.Start();
		}

		private static void InitInThread()
		{
			try
			{
				Timer = new System.Timers.Timer();
				Timer.Interval = 1000; //ms = 1 sec
				Timer.Start();

				// The cap on rolling chart lengths used by every sampler. At one tick per second
				// it covers about a minute of history.
				ChartMaxCount = 60;

				OzSystemInformationManager_Cpu.Init();
				OzSystemInformationManager_Ram.Init();

				OzSystemInformationManager_Ethernet.Init();
				OzSystemInformationManager_Hdd.Init();

				SystemInforamationManagerStarted = true;
			}
			catch { }
		}

		/// <summary>
		/// Stops the timer without disposing of it, then detaches each sampler. The samplers check
		/// for a null Timer, so Stop is safe to call before Init has finished.
		/// </summary>
		public static void Stop()
		{
			if (Timer != null)
				Timer.Stop();

			OzSystemInformationManager_Cpu.Stop();
			OzSystemInformationManager_Ram.Stop();
			OzSystemInformationManager_Ethernet.Stop();
			OzSystemInformationManager_Hdd.Stop();
		}
	}
}
