/*
 * Feature entry for Infobip: a single lazily created instance registers OzC_InfobipRestClient with
 * the SMS net connection and SMS client provider selectors and depends only on the SMS feature.
 */
using Ozeki.Common;

namespace Ozeki
{
	[OzA_NiceTypeName("Infobip")]
	internal class OzFeatureInfobip : OzFeature
	{
		private static readonly object _sync = new object();
		private static OzFeatureInfobip _instance;


		private OzFeatureInfobip() { }


		protected override void DoRegisterTypes()
		{
			// Register provider types that can be configured for a Infobip client.
			OzTypeSelector_Reg<IOzSMSNetConnection>
                .RegisterType(typeof(OzC_InfobipRestClient));
            OzTypeSelector_Reg<OzC_SMSClientProvider>
                .RegisterType(typeof(OzC_InfobipRestClient));
        }


		protected override OzFeature[] DoGetDependencies()
		{
			return new[]
			{
				OzFeatureSMS.Instance
			};
		}


		public static OzFeatureInfobip Instance
		{
			get
			{
				// The instance is checked once without the lock and again inside it, so concurrent
				// first calls still create only one object.
				if (_instance != null)
					return _instance;

				lock (_sync)
				{
					if (_instance != null)
						return _instance;

					return _instance = new OzFeatureInfobip();
				}
			}
		}
	}
}
