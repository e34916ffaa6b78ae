/*
 * Describes a Windows device from WMI. GetVersionName combines the caption, service pack and
 * architecture from Win32_OperatingSystem with Environment.OSVersion. Each failure path ends in a
 * fixed fallback text instead of an exception. The installation date falls back to the current
 * time when lookup or conversion fails.
 */
using System.Text;
using System.Management;
using System;

namespace DalraVel
{
    public class OzDeviceDescriptionHelper_Windows : OzDeviceDescriptionHelper
    {
        public override DateTime GetOsInstallationDate()
        {
            try
            {
                // InstallDate is a DMTF datetime string, and ManagementDateTimeConverter turns it
                // into a DateTime.
                return ManagementDateTimeConverter.ToDateTime(OzWindowsIdentifier.Identifier<string>("Win32_OperatingSystem", "InstallDate"));
            }
            catch
            {
                return DateTime.Now;
            }
        }
        /// <summary>
        /// Uses only the first result. With caption "Microsoft Windows 10 Pro", no CSDVersion and
        /// architecture "64-bit", it yields "Microsoft Windows 10 Pro (10.0.19045.0) 64-bit". No
        /// rows, or an exception, give "Unknown".
        /// </summary>
        private string OzGetOsVersionFromWmi()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                foreach (ManagementObject managementObject in searcher.Get())
                {
                    if (managementObject != null)
                    {
                        var stringBuilder = new StringBuilder();
                        var str1 = managementObject.GetPropertyValue("Caption");
                        var str2 = managementObject.GetPropertyValue("CSDVersion");
                        var str3 = managementObject.GetPropertyValue("OSArchitecture");

                        stringBuilder.Append(str1);
                        if (str2 != null)
                        {
                            stringBuilder.Append(str2);
                        }

                        stringBuilder.Append(" (").Append(Environment.OSVersion.Version).Append(") ").Append(str3);

                        return stringBuilder.ToString();
                    }

                    return Environment.OSVersion.ToString();
                }
            }
            catch
            {
            }
            return "Unknown";
        }

        protected override string GetVersionName()
        {
            try
            {
                string osVersion = String.Empty;
                OperatingSystem osValue = Environment.OSVersion;

                try
                {
                    osVersion = OzGetOsVersionFromWmi();
                }
                catch
                {
                }

                // A WMI failure returns "Unknown" rather than empty, so this branch normally runs.
                // The platform name is used only when the result is empty.
                if (osVersion != "")
                {
                    osVersion += " " + osValue.ServicePack;
                }
                else
                {
                    osVersion += osValue.Platform.ToString();
                }
                
                // The version is appended only if it is not already in the text. The WMI text
                // usually contains it, while "Unknown " becomes "Unknown  (10.0…)".
                if (!osVersion.Contains(osValue.Version.ToString()))
                {
                    osVersion += " (" + osValue.Version + ")";
                }

                return osVersion;
            }
            catch
            {
            }
            return "Unknown OS";
        }
    }
}
