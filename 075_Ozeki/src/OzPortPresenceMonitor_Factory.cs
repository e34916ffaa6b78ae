/*
 * Holds one process-wide monitor factory set through SetInstance. Reading Instance before that
 * logs an error and yields null, which makes OzSerialPortList report no ports.
 */
namespace Ozeki
{
	public abstract class OzPortPresenceMonitor_Factory
	{
		public static void SetInstance(OzPortPresenceMonitor_Factory instance)
		{
			_instance = instance;
		}

		public static OzPortPresenceMonitor_Factory Instance
		{
			get
			{
				if (_instance == null)
				{
					OzLogger.Log(OzFeatureSerialPorts.Instance.LogSource, LogLevel.Error, "Please include Ozeki.HW.SerialPorts.DiscoveryWin in your project to be able to use serial communication.");
					return null;
				}
				return _instance;
			}
		}

		public abstract IPortPresenceMonitor GetMonitor();

		private static OzPortPresenceMonitor_Factory _instance = null;
	}
}
