using Ozeki.Ext.P2P;
using Ozeki.Ext.HW;

namespace Ozeki {
	///  <summary> Gets loaded when the messenger starts and creates required powers and features. </summary>
	public class Loader_HWChat : OzLoader {
		private static bool _deviceSerialPowersCreated;

		///  <summary> Creates your powers. <remarks> This method is automatically called when the SDK project is loaded or resumed. </remarks> </summary>
		public override void CreateTypes(object context) {
			// User powers come from the P2P loader.
			Loader_P2P.CreatePowersForUser();
		}

		///  <summary> Creates your features. <remarks> This method is automatically called when the SDK project is loaded or resumed. </remarks> </summary>
		public override void CreateFeatures(object context) {
			OzFeatureManager.Instance.Add(OzFeatureSerialDevices.Instance);
		}

		///  <summary> Creates your applications. <remarks> This method is automatically called when the SDK project is loaded or resumed. </remarks> </summary>
		public override void CreateApps(object context) {
		}

		/// <summary>
		/// Registers the four chat powers for serial devices only when asked. The static flag turns
		/// repeat calls into no-ops, so each registration runs once.
		/// </summary>
		public static void CreatePowersForDeviceSerial() {
			if (_deviceSerialPowersCreated)
				return;
			// The flag is set before registering, so if a registration below throws, later calls
			// still return early and skip the rest.
			_deviceSerialPowersCreated = true;
			OzPowerHost.PowerRegistrationForType(typeof(OzC_DeviceSerial), typeof(OzPowerChat_Window), OzPowerRegistrationMode.Default);
			OzPowerHost.PowerRegistrationForType(typeof(OzC_DeviceSerial), typeof(OzPowerChat_ConversationHost), OzPowerRegistrationMode.Default);
			OzPowerHost.PowerRegistrationForType(typeof(OzC_DeviceSerial), typeof(OzPowerChat_ForwardOutToNetwork), OzPowerRegistrationMode.Default);
			OzPowerHost.PowerRegistrationForType(typeof(OzC_DeviceSerial), typeof(OzPowerChat_ForwardOutToNetwork_FriendsAsSubscribers), OzPowerRegistrationMode.Default);
		}
	}
}
