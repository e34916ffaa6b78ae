/*
 * Provides the SMS testing feature as a lazily created singleton that depends on the SMS feature.
 * On start it gives the admin@localhost connection the test-intercept power, but only if that
 * connection exists.
 */
namespace Ozeki
{
	[OzA_NiceTypeName("SMS Testing")]
	public class OzFeatureSMSTesting : OzFeature
	{
		private static readonly object _sync = new object();

		private static OzFeatureSMSTesting _instance = null;

		protected override void DoInitialize()
		{
		}

		protected override OzFeature[] DoGetDependencies()
		{
			return new OzFeature[1]
			{
				OzFeatureSMS.Instance
			};
		}

		protected override void DoStart()
		{
			if (!OzConnectionManager.Instance.ContainsKey("admin@localhost"))
			{
				return;
			}
			OzC ozC = OzConnectionManager.Instance["admin@localhost"];
			ozC.CreatePower(typeof(OzPowerTestIntercept));
		}

		protected override void DoStop()
		{
		}

		public static OzFeatureSMSTesting Instance
		{
			get
			{
				// Double-checked locking: the unlocked check skips the lock once the instance
				// exists, and the second check under the lock stops two threads from both creating
				// one.
				if (_instance != null)
				{
					return _instance;
				}
				lock (_sync)
				{
					if (_instance != null)
					{
						return _instance;
					}
					_instance = new OzFeatureSMSTesting();
					return _instance;
				}
			}
		}

		protected OzFeatureSMSTesting()
		{
		}
	}
}
