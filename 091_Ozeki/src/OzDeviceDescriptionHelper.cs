/*
 * Builds a one-line description of the host machine from overridable parts, and leaves the OS
 * version, system info and install date to a platform-specific subclass. A subclass registers
 * itself through SetInstance, and Instance returns that object, or null until some registration
 * happens; both go through the same lock. GetDeviceDescriptionString joins the device name, model,
 * category, CPU architecture and short OS version, and OzGetOsVersion can append the extended
 * system info.
 */
using System;
using System.Text;

namespace Ozeki
{
    public abstract class OzDeviceDescriptionHelper
    {
        public abstract DateTime GetOsInstallationDate();

        protected abstract string GetVersionName();

        protected abstract string GetSystemInfo();

        private static OzDeviceDescriptionHelper _instance = null;
        protected static void SetInstance(OzDeviceDescriptionHelper instance)
        {
            lock (_sync)
            {
                _instance = instance;
            }
        }

        private static readonly object _sync = new object();
        public static OzDeviceDescriptionHelper Instance
        {
            get
            {
                lock (_sync)
                {
                    return _instance;
                }
            }
        }


        /// <summary>
        /// Returns the operating system platform.
        /// </summary>
        public virtual OsType OsType
        {
            get { return OsType.Win; }
        }

        /// <summary>
        /// Returns with the architecture of the processor
        /// </summary>
        public virtual CPUPlatform CPUArchitecture
        {
            get
            {
                // A 4-byte pointer means a 32-bit process and yields X86, and any other size, such
                // as 8, yields X64, so this reports the bitness of the running process.
                if (System.IntPtr.Size == 4)
                {
                    return CPUPlatform.X86;
                }
                else
                {
                    return CPUPlatform.X64;
                }
            }
        }

        public virtual OzHardwareCategory GetDeviceType()
        {
            return OzHardwareCategory.DesktopPC;
        }

        public virtual string DeviceName()
        {
            try
            {
                return System.Environment.MachineName;
            }
            catch
            {
                return "Unevailable";
            }
        }

        public virtual string GetModelName()
        {
            return "PC";
        }

        public string GetDeviceDescriptionString()
        {
            try
            {
                // With the default overrides, a machine named HOST and a 64-bit process, the
                // result is "HOST | PC(DesktopPC, X64) " followed by the text from GetVersionName.
                StringBuilder builder = new StringBuilder();

                builder.Append(DeviceName());
                builder.Append(" | ");
                builder.Append(GetModelName());
                builder.Append("(");
                builder.Append(GetDeviceType().ToString());
                builder.Append(", ");
                builder.Append(CPUArchitecture.ToString());
                builder.Append(") ");
                builder.Append(OzGetOsVersion());
                return builder.ToString();
            }
            catch (Exception exc)
            {
                // Any exception from an override becomes this fallback text with its message
                // instead of reaching the caller.
                return "Device description not available. " + exc.Message;
            }
        }

        public string OzGetOsVersion(bool extended = false)
        {
            if (!extended)
            {
                return GetVersionName();
            }
            else
            {
                // Extended output puts the system info on a second line after a CRLF.
                return GetVersionName() + "\r\n" + GetSystemInfo();
            }
        }

        protected OzDeviceDescriptionHelper()
        {
        }
    }
}
