using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// The stored licenses (Licenses/License_* under the data folder).
    /// </summary>
    public class OzLicenseCodeManager : OzItemManager<OzLicenseCode>
    {
        private static readonly object _sync = new object();
        private static OzLicenseCodeManager _instance;

        public static OzLicenseCodeManager Instance
        {
            get
            {
                if (_instance != null) return _instance;
                lock (_sync)
                {
                    return _instance ??= new OzLicenseCodeManager();
                }
            }
        }

        protected OzLicenseCodeManager()
        {
            Name = "Licenses";
            MakePersistent("Licenses", "License_");
        }

        /// <summary>
        /// Once a license is activated, the trial licenses of its product are removed.
        /// </summary>
        public void RemoveTrialLicenses(OzLicenseCode activated)
        {
            if (activated == null) return;
            foreach (var trial in this.Where(l => l.IsTrial && l != activated && l.ProductCode == activated.ProductCode).ToList())
            {
                Remove(trial);
            }
        }
    }
}
