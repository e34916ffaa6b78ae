using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// The licence's limit on SMS service provider connections (IOzSMSNetConnection), asked by the
    /// SMS connection install page before it shows an install form. The limit is the service
    /// provider count (DL) of the best SMS licence when that licence is activated; an expired
    /// licence allows none; otherwise the limitation's default holds.
    /// </summary>
    public class OzConstraint_SMSConnectionCount
    {
        private static readonly OzConstraint_SMSConnectionCount _instance = new OzConstraint_SMSConnectionCount();

        public static OzConstraint_SMSConnectionCount Instance
        {
            get { return _instance; }
        }

        protected OzConstraint_SMSConnectionCount()
        { }

        /// <summary>
        /// True while the installed SMS service provider connections are fewer than the limit.
        /// </summary>
        public bool CanInstallSMSClient()
        {
            int installed = OzConnectionManager.Instance.Select().Query()
                .Count(c => c is IOzSMSNetConnection && !(c is OzC_AnySMSServiceProvider));
            return installed < MaxSMSConnectionCount;
        }

        public static int MaxSMSConnectionCount
        {
            get
            {
                OzLicenseCode lc = OzFeatureSMS.Instance.GetBestSMSLicense();
                if (lc != null && (lc.IsExpired || lc.State == OzLicenseState.Expired))
                    return 0;

                string value;
                bool activated = lc != null && !lc.IsTrial && lc.State == OzLicenseState.Activated;
                if (!activated || !lc.Limitations.TryGetValue(OzLimitationServiceProviderCount.GetShortCode, out value))
                    value = new OzLimitationServiceProviderCount().DefaultValue;

                int max;
                return int.TryParse(value, out max) ? max : 0;
            }
        }
    }
}
