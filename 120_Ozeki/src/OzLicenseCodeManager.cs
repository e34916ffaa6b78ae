using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// The stored licenses (Licenses/License_* under the data folder). A license counts as
    /// activated only when its stored State is Activated; a code that was stored but never
    /// verified keeps the state it was stored with and gives nothing beyond a trial.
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

        private OzLicenseCodeManager(string licenseCodeDir)
        {
            Name = "Licenses";
            MakePersistent(new OzPersistenceFileConfig(licenseCodeDir, "License_"));
        }

        /// <summary>
        /// A manager of the licenses stored in another folder (e.g. another installation's
        /// Licenses folder), apart from Instance.
        /// </summary>
        public static OzLicenseCodeManager CreateInstance(string licenseCodeDir)
        {
            return new OzLicenseCodeManager(licenseCodeDir);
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

        /// <summary>
        /// The trial licenses of every product that has a non-trial license stored are removed.
        /// </summary>
        public void RemoveTrialLicenses()
        {
            foreach (var code in this.Where(l => !l.IsTrial).ToList())
            {
                RemoveTrialLicenses(code);
            }
        }

        /// <summary>
        /// The stored license with this serial number, or a new one with it (no activation code
        /// yet) added to the stored ones.
        /// </summary>
        public OzLicenseCode FindOrCreateSerialNumber(string serialNumber)
        {
            OzLicenseCode code = this.FirstOrDefault(l => l.SerialNumber == serialNumber);
            if (code != null) return code;
            code = new OzLicenseCode { SerialNumber = serialNumber };
            Add(code);
            return code;
        }

        /// <summary>
        /// The licenses of the product that count: trial licenses and activated ones. A non-trial
        /// code whose state is not Activated does not count.
        /// </summary>
        private List<OzLicenseCode> countingLicenses(string productCode)
        {
            return this.Where(l => l.ProductCode == productCode && (l.IsTrial || l.State == OzLicenseState.Activated)).ToList();
        }

        /// <summary>
        /// The best license of the product: one that has not expired before one that has, an
        /// activated one before a trial, then the one valid longest (no end date is longest).
        /// Null when none is stored.
        /// </summary>
        public OzLicenseCode GetBestLicenseCode(string productCode)
        {
            return countingLicenses(productCode)
                .OrderBy(l => isExpired(l))
                .ThenBy(l => l.IsTrial || l.State != OzLicenseState.Activated)
                .ThenByDescending(l => l.ValidUntil ?? System.DateTime.MaxValue)
                .FirstOrDefault();
        }

        /// <summary>
        /// NotLicensed when no license of the product is stored, Expired when the best one has
        /// expired, Activated for an activated license and Trial otherwise.
        /// </summary>
        public OzLicenseState GetLicenseState(string productCode)
        {
            OzLicenseCode best = GetBestLicenseCode(productCode);
            if (best == null) return OzLicenseState.NotLicensed;
            if (isExpired(best)) return OzLicenseState.Expired;
            if (!best.IsTrial && best.State == OzLicenseState.Activated) return OzLicenseState.Activated;
            return OzLicenseState.Trial;
        }

        /// <summary>
        /// The largest whole-number value of the limitation (e.g. "EXT" for extensions) among the
        /// activated licenses that have not expired; 0 when none holds it.
        /// </summary>
        public int GetIntLimitation(string limitationCode)
        {
            int result = 0;
            foreach (var code in this.Where(l => !l.IsTrial && l.State == OzLicenseState.Activated && !isExpired(l)))
            {
                if (code.Limitations.TryGetValue(limitationCode, out string value) && int.TryParse(value, out int limit) && limit > result)
                    result = limit;
            }
            return result;
        }

        private static bool isExpired(OzLicenseCode code)
        {
            return code.IsExpired || code.State == OzLicenseState.Expired;
        }
    }
}
