using System;
using System.Collections.Concurrent;

namespace Ozeki
{
    /// <summary>
    /// The program's licenses: the hardware ID a license is bound to and the notice sent when the
    /// stored licenses change.
    /// </summary>
    [OzA_NiceTypeName("Licensing")]
    public class OzFeatureLicensing : OzFeature
    {
        private static readonly object _sync = new object();
        private static OzFeatureLicensing _instance;

        public static OzFeatureLicensing Instance
        {
            get
            {
                if (_instance != null) return _instance;
                lock (_sync)
                {
                    return _instance ??= new OzFeatureLicensing();
                }
            }
        }

        /// <summary>
        /// This computer's hardware ID, as an activation request names it.
        /// </summary>
        public OzHardware Hardware
        {
            get { return OzHardware.Instance; }
        }

        public event EventHandler OnLicenseUpdated;

        /// <summary>
        /// The texts products show about their licenses, by "PRODUCT.Kind" (Kind: WillExpire,
        /// Expired, Trial, PurchaseURL).
        /// </summary>
        public ConcurrentDictionary<string, string> LicenseMessages { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// By product code: whether the product's license messages are to be shown now.
        /// </summary>
        public ConcurrentDictionary<string, Func<bool>> LicenseMessageRelevant { get; } = new ConcurrentDictionary<string, Func<bool>>();

        /// <summary>
        /// A license message to show the user (e.g. as a tray notice).
        /// </summary>
        public event EventHandler<OzEventArgs<string>> OnLicenseMessageNotification;

        /// <summary>
        /// The day the program was installed, as the kernel configuration records it.
        /// </summary>
        public DateTime InstallDate
        {
            get
            {
                OzConf_KernelBase config = OzConfigManager.Instance.Select<OzConf_KernelBase>(OzConf_KernelBase.ConfigID);
                return config == null ? OzDateTime.Now : config.installDate;
            }
        }

        public void CallOnLicenseCodesUpdated()
        {
            OzLogger.Log(LogSource, LogLevel.Info, "License codes updated.");
            OnLicenseUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
