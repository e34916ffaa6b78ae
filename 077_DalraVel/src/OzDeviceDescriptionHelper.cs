using System;

namespace DalraVel
{
    /// <summary>
    /// Describes the device the tool runs on. Instance stays null until a subclass sets it; the
    /// callers then fall back to Environment.OSVersion.
    /// </summary>
    public abstract class OzDeviceDescriptionHelper
    {
        public static OzDeviceDescriptionHelper Instance { get; protected set; }

        public abstract DateTime GetOsInstallationDate();

        protected abstract string GetVersionName();

        public virtual OsType OsType
        {
            get { return OsType.Win; }
        }

        /// <summary>
        /// A 4-byte pointer means X86; any other size is reported as X64.
        /// </summary>
        public virtual CPUPlatform CPUArchitecture
        {
            get
            {
                if (System.IntPtr.Size == 4)
                {
                    return CPUPlatform.X86;
                }
                return CPUPlatform.X64;
            }
        }

        public virtual OzHardwareCategory GetDeviceType()
        {
            return OzHardwareCategory.DesktopPC;
        }

        public virtual string GetModelName()
        {
            return "PC";
        }

        public string OzGetOsVersion()
        {
            return GetVersionName();
        }
    }
}
