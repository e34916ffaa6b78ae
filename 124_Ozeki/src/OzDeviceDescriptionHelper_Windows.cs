using System;
using System.IO;
using System.Text;
using System.Management;
using Microsoft.VisualBasic.Devices;

namespace Ozeki
{
    /// <summary>
    /// Windows-specific implementation of the device description helper.
    /// Retrieves OS version information, installation date, and memory and disk information 
    /// using the runtime environment, WMI queries, and drive information.
    /// </summary>
    public class OzDeviceDescriptionHelper_Windows : OzDeviceDescriptionHelper
    {
        /// <summary>
        /// Construction errors are swallowed, leaving the previously registered helper in place.
        /// </summary>
        public static void TakeOver()
        {
            try
            {
                SetInstance(new OzDeviceDescriptionHelper_Windows());
            }
            catch { }
        }

        /// <summary>
        /// Gets the operating system installation date.
        /// </summary>
        /// <returns>The OS installation date as a DateTime, or the current time if retrieval fails.</returns>
        public override DateTime GetOsInstallationDate()
        {
            try
            {
                // InstallDate is in CIM DMTF datetime format, which this converter parses into
                // local time.
                return ManagementDateTimeConverter.ToDateTime(
                    OzWindowsIdentifier.Identifier<string>("Win32_OperatingSystem", "InstallDate"));
            }
            catch
            {
                // Failure yields the current time, which cannot be told apart from a system
                // installed just now.
                return OzDateTime.Now;
            }
        }

        /// <summary>
        /// Gets memory information and information about the ready fixed drives as formatted text.
        /// </summary>
        /// <returns>The memory and disk description; sections that cannot be retrieved are left out.</returns>
        protected override string GetSystemInfo()
        {
            StringBuilder info = new StringBuilder();
            try
            {
                ComputerInfo ci = new Microsoft.VisualBasic.Devices.ComputerInfo();
                info.AppendLine("Memory information:");
                // Bytes to MB by integer division: 17,179,869,184 bytes gives 16,384 MB. "0,0"
                // adds group separators and shows at least two digits.
                info.AppendLine(string.Format("  Total Physical Memory:     {0,15} MB", (ci.TotalPhysicalMemory / 1024 / 1024).ToString("0,0")));
                info.AppendLine(string.Format("  Available Physical Memory: {0,15} MB", (ci.AvailablePhysicalMemory / 1024 / 1024).ToString("0,0")));
                info.AppendLine(string.Format("  Total Virtual Memory:      {0,15} MB", (ci.TotalVirtualMemory / 1024 / 1024).ToString("0,0")));
                info.AppendLine(string.Format("  Available Virtual Memory:  {0,15} MB", (ci.AvailableVirtualMemory / 1024 / 1024).ToString("0,0")));
                info.AppendLine();
            }
            catch (Exception) { }
            
            try
            {
                info.Append("Disk information:\r\n");
                DriveInfo[] s = DriveInfo.GetDrives();
                foreach (DriveInfo drive in s)
                {
                    // Not-ready drives are skipped because their size properties throw.
                    if (drive.IsReady && drive.DriveType == DriveType.Fixed)
                    {
                        info.Append(string.Format("Drive {0} \r\n", drive.Name));
                        info.Append(string.Format("  Volume label: {0}\r\n", drive.VolumeLabel));
                        info.Append(string.Format("  File system: {0}\r\n", drive.DriveFormat));
                        // Truncating MB division, e.g. 512,110,190,592 bytes prints as 488,386 MB.
                        info.Append(string.Format("  Total size of drive:            {0, 15} MB \r\n", (drive.TotalSize / 1024 / 1024).ToString("0,0")));
                        info.Append(string.Format("  Total available space:          {0, 15} MB\r\n", (drive.TotalFreeSpace / 1024 / 1024).ToString("0,0")));
                        info.Append(string.Format("  Available space to current user:{0, 15} MB\r\n", (drive.AvailableFreeSpace / 1024 / 1024).ToString("0,0")));
                    }
                }
            }
            catch (Exception) { }
            // A failed section is skipped and the other still appears; if both fail the text is
            // empty.
            return info.ToString();
        }

        /// <summary>
        /// Gets OS version string with service pack information.
        /// </summary>
        /// <returns>OS version description with service pack info, or "Unknown OS" if unavailable.</returns>
        protected override string GetVersionName()
        {
            try
            {
                string retVal = Environment.OSVersion.ToString();
                OperatingSystem osInfo = Environment.OSVersion;
                // OperatingSystem.ToString is normally non-empty, so the platform branch rarely
                // runs.
                if (retVal != "")
                {
                    retVal = retVal + " " + osInfo.ServicePack;
                }
                else
                {
                    retVal += osInfo.Platform.ToString();
                }
                // Appends the bare version only when it is not already part of the text.
                if (!retVal.Contains(osInfo.Version.ToString()))
                    retVal += " (" + osInfo.Version?.ToString() + ")";
                return retVal;
            }
            catch
            {
                return "Unknown OS";
            }
        }


    }
}
