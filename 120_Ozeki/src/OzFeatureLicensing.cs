using System;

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

        public void CallOnLicenseCodesUpdated()
        {
            OzLogger.Log(LogSource, LogLevel.Info, "License codes updated.");
            OnLicenseUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
