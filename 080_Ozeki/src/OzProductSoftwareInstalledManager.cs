/*
 * A single persisted manager of installed packages, with static queries by name and version.
 * Version strings are parsed with System.Version, so comparisons are numeric per component, and a
 * string it cannot parse throws. Overloads that take a "Name vVersion" string split it with
 * OzInstallManager.TryGetNameAndVersion and return false or null when that fails. The constructor
 * attaches the deletion constraint and registers the manager as the default for installed
 * packages.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzProductSoftwareInstalledManager : OzItemManager<OzProductSoftwareInstalled>
    {
        private static OzProductSoftwareInstalledManager _instance;
        private static readonly object sync = new object();

        public static OzProductSoftwareInstalled GetLatestProduct(string namePlusVersion)
        {
            string name;
            Version version;
            if (!OzInstallManager.TryGetNameAndVersion(namePlusVersion, out name, out version))
                return null;

            return GetLatestProduct(name, version);
        }

        /// <summary>
        /// Keeps packages with this name at the requested version or newer, then takes the newest.
        /// For example, with 1.2 and 1.10 installed and 1.0 requested, the result is 1.10, because
        /// 10 &gt; 2 numerically.
        /// </summary>
        public static OzProductSoftwareInstalled GetLatestProduct(string name, Version version)
        {
            return Instance.Select().Where(x =>
                    x.Product.Name == name &&
                    (new Version(x.Product.Version)) >= version)
                .OrderByDescending(x => new Version(x.Product.Version)).First();
        }

        public static List<OzProductSoftwareInstalled> GetAllVersionsByDesc(string name)
        {
            return Instance.Select().Where(x =>
                    x.Product.Name == name)
                .OrderByDescending(x => new Version(x.Product.Version)).Query();
        }

        public static List<OzProductSoftwareInstalled> GetPreviousVersionsByDesc(OzProductSoftware software)
        {
            Version version = new Version(software.Version);
            // Keeps only versions strictly lower than the given software's version, newest first.
            return Instance.Select().Where(x => x.Product.Name == software.Name && new Version(x.Version) < version)
                .OrderByDescending(x => new Version(x.Product.Version)).Query();
        }

        public static bool IsInstalled(OzProductSoftware software)
        {
            return IsInstalled(software.Name, new Version(software.Version));
        }

        public static bool IsInstalled(string namePlusVersion)
        {
            string name;
            Version version;
            if (!OzInstallManager.TryGetNameAndVersion(namePlusVersion, out name, out version))
                return false;

            return IsInstalled(name, version);
        }

        /// <summary>
        /// Needs exact Version equality. "1.0" and "1.0.0" do not match, because the first has no
        /// build component.
        /// </summary>
        public static bool IsInstalled(string name, Version version)
        {
            return Instance.Select().Count(x =>
                x.Product.Name == name &&
                new Version(x.Product.Version) == version) > 0;
        }

        public static bool IsInstalled_OrNewer(OzProductSoftware software)
        {
            return IsInstalled_OrNewer(software.Name, new Version(software.Version));
        }

        public static bool IsInstalled_OrNewer(string namePlusVersion)
        {
            string name;
            Version version;
            if (!OzInstallManager.TryGetNameAndVersion(namePlusVersion, out name, out version))
                return false;

            return IsInstalled_OrNewer(name, version);
        }

        /// <summary>
        /// True when any package with this name is at the given version or newer.
        /// </summary>
        public static bool IsInstalled_OrNewer(string name, Version version)
        {
            return Instance.Select().Count(x =>
                x.Product.Name == name && 
                new Version(x.Product.Version) >= version) > 0;
        }

        public static bool IsInstalled_OrNewer_AndNoReinstallRequired(OzProductSoftware software)
        {
            return IsInstalled_OrNewer_AndNoReinstallRequired(software.Name, new Version(software.Version));
        }

        public static bool IsInstalled_OrNewer_AndNoReinstallRequired(string namePlusVersion)
        {
            string name;
            Version version;
            if (!OzInstallManager.TryGetNameAndVersion(namePlusVersion, out name, out version))
                return false;

            return IsInstalled_OrNewer_AndNoReinstallRequired(name, version);
        }

        /// <summary>
        /// As IsInstalled_OrNewer, but flagged packages do not count. For example, 2.0 installed
        /// with ReinstallRequired set gives false for 1.0, while IsInstalled_OrNewer gives true.
        /// </summary>
        public static bool IsInstalled_OrNewer_AndNoReinstallRequired(string name, Version version)
        {
            return Instance.Select().Count(x =>
                x.Product.Name == name &&
                new Version(x.Product.Version) >= version &&
                x.ReinstallRequired == false) > 0;
        }

        /// <summary>
        /// Strictly newer only; an equal version gives false. IsPreviousVersionInstalled mirrors
        /// this with strictly lower versions.
        /// </summary>
        public static bool IsNewerVersionInstalled(OzProductSoftware software)
        {
            Version version = new Version(software.Version);
            return Instance.Select().Count(x => x.Product.Name == software.Name && new Version(x.Version) > version) > 0;
        }

        public static bool IsPreviousVersionInstalled(OzProductSoftware software)
        {
            Version version = new Version(software.Version);
            return Instance.Select().Count(x => x.Product.Name == software.Name && new Version(x.Version) < version) > 0;
        }

        /// <summary>
        /// The instance is created on first access. Checking null again inside the lock stops two
        /// threads from both creating one.
        /// </summary>
        public static OzProductSoftwareInstalledManager Instance
        {
            get
            {
                // Uses double checking
                if (_instance == null)
                {
                    lock (sync)
                    {
                        if (_instance == null)
                            _instance = new OzProductSoftwareInstalledManager();
                    }
                }
                return _instance;
            }
        }

        private OzProductSoftwareInstalledManager() : base()
        {
            // Attaching the constraint here makes removals through this manager go through the
            // CanDelete check.
            AddConstraint(new OzConstraint_RejectDeletion_IfCanDeleteFalse());
            MakePersistent("AppData", "AppStore", "Installed", "Installed_");
            // Registers this instance as the default manager for OzProductSoftwareInstalled.
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzProductSoftwareInstalled), this, true);
        }
    }
}
