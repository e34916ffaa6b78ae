/*
 * Registers the cluster as a licensed feature and handles its license. GetBestLicense looks up the
 * best license for ProductCode and installs a trial first when none exists; both inspectors rely
 * on it for the service limit and the expiry check. DoStart publishes the license messages and
 * then installs both inspectors, so starting the feature is what brings limit and expiry checking
 * into effect. LogLicenseLimitations reports the static ServiceCountLimit and TimeLimit fields.
 */
using System;
using Ozeki;
using Ozeki.Gui;
using FenreRa.Cluster;
namespace Ozeki
{
    [OzA_NiceTypeName("Cluster")]
    public class OzFeatureCluster : OzFeature
    {
        public const string ProductCode = "OZ2CLU";
        /// <summary>
        /// LogLicenseLimitations reports zero or less as unlimited.
        /// </summary>
        public static int ServiceCountLimit;
        /// <summary>
        /// DateTime.MinValue, the default, is reported as not limited.
        /// </summary>
        public static DateTime TimeLimit;
        private static readonly object _sync = new object();
        private static OzFeatureCluster _instance;
        public static void LogLicenseLimitations(OzLogSource logSource)
        {
            var serviceCountText = "Unlimited";
            if (ServiceCountLimit > 0)
            {
                serviceCountText = ServiceCountLimit.ToString();
            }
            OzLogger.Log(logSource, LogLevel.Info, "Cluster service count limit: " + serviceCountText);
            var timeLimitText = "Not limited";
            if (TimeLimit > DateTime.MinValue)
            {
                timeLimitText = TimeLimit.ToString("yyyy-MM-dd HH:mm:ss");
            }
            OzLogger.Log(logSource, LogLevel.Info, "Cluster time limit: " + timeLimitText);

        }
        protected override OzFeature[] DoGetDependencies()
        {
            // The background feature provides the scheduler that the period inspector uses, and
            // licensing holds the license codes and message tables used here.
            return new OzFeature[] { OzFeatureLicensing.Instance, OzFeatureBackground.Instance, OzFeatureCommunication.Instance };
        }
        public OzLicenseCode GetBestLicense()
        {
            // The lookup is repeated after installing, so the trial just added is returned; if it
            // still yields null, the error is logged and null goes back to the caller.
            if (OzLicenseCodeManager.Instance.GetBestLicenseCode(ProductCode) == null)
            {
                InstallTrialLicense();
            }
            var license = OzLicenseCodeManager.Instance.GetBestLicenseCode(ProductCode);
            if (license == null)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not install trial license");
            }
            return license;
        }
        public void InstallTrialLicense()
        {
            var lc = new OzLicenseCode();
            lc.SerialNumber = "OZ2CLU-CLUSTER-TRIAL-LICENSE";
            // The date part is built from the local clock at call time, seven days ahead in
            // yyyy.MM.dd. form, so each call yields a different code.
            lc.ActivationCode = 
                "OZ2CLU;SCN:10,C:40,P:" +
                DateTime.Now.AddDays(7).ToString("yyyy.MM.dd.") +
                ";TPM;000000000000000000000000;0000000000000000";
            // Parse fills the license fields from the code before the license is added to the
            // manager.
            lc.Parse(lc.ActivationCode);
            OzLicenseCodeManager.Instance.Add(lc);
        }
        private void setLicenseMessages()
        {
            string willExpireMessage = "Cluster will not function in ";
            // AddOrUpdate stores the same text whether or not the key already exists, so running
            // this again on restart simply overwrites the entries.
            OzFeatureLicensing.Instance.LicenseMessages.AddOrUpdate(
                "OZ2CLU.WillExpire", willExpireMessage, (ProductCode, oldValue) => willExpireMessage);
            string expiredMessage = 
                "To use the Cluster you need a license.";
            OzFeatureLicensing.Instance.LicenseMessages.AddOrUpdate(
                "OZ2CLU.Expired", expiredMessage, (ProductCode, oldValue) => expiredMessage);
            string trialMessage =
                "The cluster service operates in trial mode.";
            OzFeatureLicensing.Instance.LicenseMessages.AddOrUpdate(
                "OZ2CLU.Trial", trialMessage, (ProductCode, oldValue) => trialMessage);

            string purchaseUrl =
                "https://shop.example/index.php?owpn=1011&purchase_product_id=7";
            OzFeatureLicensing.Instance.LicenseMessages.AddOrUpdate(
                "OZ2CLU.PurchaseURL", purchaseUrl, (ProductCode, oldValue) => purchaseUrl);
            OzFeatureLicensing.Instance.LicenseMessageRelevant.AddOrUpdate(
                OzFeatureCluster.ProductCode, relevanceCheck, (ProductCode, oldValue) => relevanceCheck);
        }
        private bool relevanceCheck()
        {
            return true;
        }
        protected override void DoStart()
        {
            setLicenseMessages();
            OzClusterServiceLimitInspector.Instance.Install();
            OzClusterServicePeriodInspector.Instance.Install();
        }
        protected override void DoStop() { }
        public static OzFeatureCluster Instance
        {
            get
            {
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
                    _instance = new OzFeatureCluster();
                    return _instance;
                }
            }
        }
        protected OzFeatureCluster() { }
    }
}
