/*
 * Registers the loopback and tester connection types and the tester user application type with
 * their type selectors, and adds the SMS testing feature; it creates no apps.
 */
namespace Ozeki
{
	public class Loader_Testing : OzLoader
	{
		public override void CreateTypes(object context)
		{
			OzTypeSelector_Reg<IOzSMSNetConnection>.RegisterType(typeof(OzC_LoopbackConnection));
			OzTypeSelector_Reg<IOzSMSNetConnection>.RegisterType(typeof(OzC_TesterConnection));
			OzTypeSelector_Reg<IOzSMSApplication>.RegisterType(typeof(OzC_TesterUser));
		}

		public override void CreateFeatures(object context)
		{
			OzFeatureManager.Instance.Add(OzFeatureSMSTesting.Instance);
		}

		public override void CreateApps(object context)
		{
		}
	}
}
