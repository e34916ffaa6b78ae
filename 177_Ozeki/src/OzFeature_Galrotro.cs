/*
 * Plugs the Galrotro client into the application as a feature. Initialization adds the shared
 * request filter to the web server. Type registration makes the client selectable both as an SMS
 * network connection and as an SMS client provider. The SMS feature is declared as a dependency,
 * and a single lazily created instance is exposed.
 */
using Ozeki.Gui;
using Ozeki.Network;
using Ozeki.VoIP;

namespace Ozeki
{
	[OzA_NiceTypeName("Galrotro")]
	class OzFeature_Galrotro : OzFeature
	{
		private static readonly object _sync = new object();
		private static OzFeature_Galrotro _instance;

		private OzFeature_Galrotro()
		{
		}

		protected override void DoInitialize()
		{
			OzWebserverGui.Instance.AddFilter(OzHttpRequestFilter_Galrotro.Instance);
		}

		protected override void DoRegisterTypes()
		{
			OzTypeSelector_Reg<IOzSMSNetConnection>.RegisterType(typeof(OzC_GalrotroClient));
			OzTypeSelector_Reg<OzC_SMSClientProvider>.RegisterType(typeof(OzC_GalrotroClient));
		}

		protected override OzFeature[] DoGetDependencies()
		{
			return new OzFeature[] { OzFeatureSMS.Instance };
		}

		public static OzFeature_Galrotro Instance
		{
			get
			{
				if (_instance != null)
				{
					return _instance;
				}
				// The lock and the second null check stop two threads that both saw null from
				// creating two instances.
				lock (_sync)
				{
					if (_instance != null)
					{
						return _instance;
					}
					_instance = new OzFeature_Galrotro();
				}
				return _instance;
			}
		}
	}
}
