using Ozeki;

namespace Ozeki
{
	public class Loader_SMS : OzLoader
    {
        public override void CreateTypes(object context)
        {
            // OzC_ConnectionGroup is registered as a type that can be chosen under OzC_Messaging.
            OzTypeSelector_Reg<OzC_Messaging>.RegisterType(typeof(OzC_ConnectionGroup));

            // Both ordinary users and admin users get the delivery report power with the default
            // registration mode.
            OzPowerHost.PowerRegistrationForType(typeof(OzUser), typeof(OzPowerDeliveryReports), OzPowerRegistrationMode.Default);
            OzPowerHost.PowerRegistrationForType(typeof(OzUserAdmin), typeof(OzPowerDeliveryReports), OzPowerRegistrationMode.Default);
        }
        public override void CreateFeatures(object context)
        {
            // Adds the single shared SMS feature instance to the feature manager.
            OzFeatureManager.Instance.Add(OzFeatureSMS.Instance);
        }
        public override void CreateApps(object context)
        {
        }
    }
}
