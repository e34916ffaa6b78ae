/*
 * Registers the SMS module with the host in three steps driven by the loader base class: type
 * registration, feature registration and app creation, the last of which adds nothing. CreateTypes
 * puts the connection group type and the SMS service provider connection interface under the
 * messaging type selector, and grants the delivery reports power to both user types.
 * CreateFeatures adds the SMS feature and then eleven provider features.
 */
using Ozeki;

namespace Ozeki
{
	public class Loader_SMS : OzLoader
    {
        public override void CreateTypes(object context)
        {
            // Connection groups join the OzC_Messaging selector alongside the provider connections
            // registered on the next line.
            OzTypeSelector_Reg<OzC_Messaging>.RegisterType(typeof(OzC_ConnectionGroup));
            // The SMS service provider connections are offered there too, under their own
            // selector (OzTypeSelector_SMSNetConnection).
            OzTypeSelector_Reg<OzC_Messaging>.RegisterType(typeof(IOzSMSNetConnection));

            // Both OzUser and OzUserAdmin get the delivery reports power in default registration
            // mode; a user type left out here gets no such registration from this loader.
            OzPowerHost.PowerRegistrationForType(typeof(OzUser), typeof(OzPowerDeliveryReports), OzPowerRegistrationMode.Default);
            OzPowerHost.PowerRegistrationForType(typeof(OzUserAdmin), typeof(OzPowerDeliveryReports), OzPowerRegistrationMode.Default);
        }
        public override void CreateFeatures(object context)
        {
            // Added first, ahead of the provider features that follow.
            OzFeatureManager.Instance.Add(OzFeatureSMS.Instance);
            // The service provider clients (177), each on the SMS feature.
            OzFeatureManager.Instance.Add(OzFeatureClickatell.Instance);
            OzFeatureManager.Instance.Add(OzFeatureTwilio.Instance);
            OzFeatureManager.Instance.Add(OzFeatureTelnyx.Instance);
            OzFeatureManager.Instance.Add(OzFeatureSinch.Instance);
            OzFeatureManager.Instance.Add(OzFeatureClickSend.Instance);
            OzFeatureManager.Instance.Add(OzFeatureInfobip.Instance);
            OzFeatureManager.Instance.Add(OzFeatureMessageBird.Instance);
            OzFeatureManager.Instance.Add(OzFeatureNexmo.Instance);
            OzFeatureManager.Instance.Add(OzFeatureVonage.Instance);
            OzFeatureManager.Instance.Add(OzFeatureMtnMadapi.Instance);
            OzFeatureManager.Instance.Add(OzFeature_Galrotro.Instance);
        }
        public override void CreateApps(object context)
        {
        }
    }
}
