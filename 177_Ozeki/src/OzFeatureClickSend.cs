/*
 * Makes the ClickSend client available as a selectable type. One lazily created instance registers
 * OzC_ClickSendRestClient under both the SMS client provider selector and the SMS net connection
 * selector, and declares the SMS feature as its only dependency.
 */
using Ozeki.Common;

namespace Ozeki
{
	[OzA_NiceTypeName("ClickSend")]
	internal class OzFeatureClickSend : OzFeature
	{
		private static readonly object _sync = new object();
		private static OzFeatureClickSend _instance;


		private OzFeatureClickSend() { }


		protected override void DoRegisterTypes()
		{
			// Register provider types that can be configured for a ClickSend client.
			OzTypeSelector_Reg<OzC_SMSClientProvider>
				.RegisterType(typeof(OzC_ClickSendRestClient));
            OzTypeSelector_Reg<IOzSMSNetConnection>
                .RegisterType(typeof(OzC_ClickSendRestClient));
        }


		protected override OzFeature[] DoGetDependencies()
		{
			return new[]
			{
				OzFeatureSMS.Instance
			};
		}


		public static OzFeatureClickSend Instance
		{
			get
			{
				// Double-checked locking: the unlocked read handles the usual case, and the second
				// check inside the lock keeps two threads from creating two instances.
				if (_instance != null)
					return _instance;

				lock (_sync)
				{
					if (_instance != null)
						return _instance;

					return _instance = new OzFeatureClickSend();
				}
			}
		}
	}
}
