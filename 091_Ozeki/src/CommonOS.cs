/*
 * Detects once, in the static constructor, whether the process runs on Windows or on something
 * else (recorded as Linux) and which CPU family it has, and offers helpers that build readable OS
 * and disk reports. The constructor picks the OS from Environment.OSVersion.Platform and then
 * routes CPU detection. On Windows it uses pointer size alone; on Linux it first scans
 * /proc/cpuinfo for an ARM model name and then falls back to the pointer-size rule. GetOsVersion
 * either delegates to OzDeviceDescriptionHelper.Instance or builds a Windows name from version
 * numbers, and with extended set it appends the drive report built by getSystemInfo.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Ozeki
{
    /// <summary>
    /// Container class of common helper methods and properties
    /// related to OS and CPU type.
    /// </summary>
    public static class CommonOS
    {
        /// <summary>
        /// Common service return value, that service started
        /// </summary>
        public const int SERVICE_STARTED = 0;

        /// <summary>
        /// Common service return value, that service has already been running
        /// </summary>
        public const int SERVICE_ALREADY_RUNNING = 1;

        /// <summary>
        /// Common service return value, that service is stopped
        /// </summary>
        public const int SERVICE_STOPPED = 2;

        /// <summary>
        /// Common service return value, that the state of the service is unkonwn.
        /// </summary>
        public const int SERVICE_UNKNOWN = 3;
        /// <summary>
        /// Holds the result of the latest Mono runtime probe made by IsRunningOnMono; monoChecked
        /// decides whether that probe is repeated.
        /// </summary>
        private static Boolean mono;
        private static Boolean monoChecked;
        /// <summary>
        /// Stays OsType.Unknown only until the static constructor runs, which always sets it to Win
        /// or Linux.
        /// </summary>
        private static OsType _os = OsType.Unknown;

        /// <summary>
        /// Returns with a value indicating the
        /// type of the OS this service is running on.
        /// </summary>
        public static OsType Os
        {
            get { return _os; }
            private set { _os = value; }
        }

        /// <summary>
        /// This initializer runs before the static constructor body, so CPU starts as Unknown;
        /// caseOfCPULinux relies on that to tell whether /proc/cpuinfo found ARM.
        /// </summary>
        public static CPUPlatform CPU { get; private set; } = CPUPlatform.Unknown;

        static CommonOS()
        {
            // Only the three Win32 platform IDs count as Windows; every other ID, such as Unix or
            // MacOSX, is classed as Linux.
            if ((Environment.OSVersion.Platform == PlatformID.Win32S) ||
               (Environment.OSVersion.Platform == PlatformID.Win32NT) ||
               (Environment.OSVersion.Platform == PlatformID.Win32Windows))
            {
                _os = OsType.Win;
            }
            else
            {
                _os = OsType.Linux;
            }

            // _os is now either Win or Linux, so exactly one branch runs and CPU is always set
            // after construction.
            switch (_os)
            {
                case OsType.Win:
                    {
                        caseOfCPUWin();
                        break;
                    }
                case OsType.Linux:
                    {
                        caseOfCPULinux();
                        break;
                    }
            }
        }

        /// <summary>
        /// Infers the CPU only from pointer width: a 4-byte IntPtr yields X86 and anything else
        /// yields X64. This reflects the process bitness, so a 32-bit process on a 64-bit machine
        /// reports X86.
        /// </summary>
        private static void caseOfCPUWin()
        {
            if (IntPtr.Size == 4)
            {
                CPU = CPUPlatform.X86;
            }
            else
            {
                CPU = CPUPlatform.X64;
            }
        }

        private static void caseOfCPULinux()
        {
            // Without /proc/cpuinfo, only the pointer-size rule is available.
            if (!File.Exists("/proc/cpuinfo"))
            {
                caseOfCPUWin();
                return;
            }

            using (StreamReader str = new StreamReader("/proc/cpuinfo"))
            {
                if (str == null)
                {
                    caseOfCPUWin();
                    return;
                }

                string line = String.Empty;

                // Reads until the first line containing "model name" and stops there whether or
                // not it mentions ARM, so only the first listed core decides. For example, "model
                // name : ARMv7 Processor rev 4" lowercases to contain "arm" and sets Arm. If no
                // line matches, the whole file is read and CPU stays Unknown.
                while (!str.EndOfStream)
                {
                    line = str.ReadLine();
                    if (line.Contains("model name"))
                    {
                        if (line.ToLower().Contains("arm"))
                        {
                            CPU = CPUPlatform.Arm;
                            Console.WriteLine("Detected arm architecture");
                        }

                       break;
                    }
                }
            }

           // Any case that did not yield Arm leaves CPU at Unknown, so X86 or X64 is then derived
           // from pointer size.
           if(CPU == CPUPlatform.Unknown)
           {
              caseOfCPUWin();
           }
        }

        #region OS and CPU Type

        /// <summary>
        /// Determins wether the service is running on the Mono environment or on Microsoft .net
        /// </summary>
        /// <returns></returns>
        public static Boolean IsRunningOnMono()
        {
            // Mono defines the type Mono.Runtime, so a non-null lookup means the process runs on
            // Mono.
            if (!monoChecked)
            {
                mono = ((Type.GetType("Mono.Runtime") != null));
            }
            return mono;
        }

        /// <summary>
        /// Returns with a string describing the type of the operating system
        /// this service is running on. Supported operating systems: windows and
        /// linux.
        /// </summary>
        /// <returns>String describing the type of the operating system
        /// this service is running on.</returns>
        public static string GetOsVersion(bool extended = false)
        {

            string ret = string.Empty;
            // When a device description helper is registered, its version text replaces the
            // Environment.OSVersion-based name entirely.
            if (OzDeviceDescriptionHelper.Instance != null)
            {
                ret = OzDeviceDescriptionHelper.Instance.OzGetOsVersion(false);

                if (!extended)
                {
                    return ret;
                }

                return ret + Environment.NewLine + SystemInfo;
            }

            // Any exception while reading the version is swallowed, and ret is returned as far as
            // it was built, possibly empty.
            try
            {
                var osInfo = Environment.OSVersion;
                switch (osInfo.Platform)
                {
                    case PlatformID.Win32Windows:
                        {
                            ret = caseOfVersionWin32Windows(osInfo); ;
                            break;
                        }
                    case PlatformID.Win32NT:
                        {
                            ret = caseOfWin32NT(osInfo);
                            break;
                        }
                }

                // Platforms without a table entry, and unmatched versions, fall back to the
                // platform enum name, e.g. "Unix". After this ret is non-empty, so the service
                // pack text is always appended.
                if(String.IsNullOrEmpty(ret))
                {
                    ret += osInfo.Platform;
                }
                if (!String.IsNullOrEmpty(ret))
                {
                    ret = ret + " " + osInfo.ServicePack;
                }

                // Example: Win32NT with version 6.1.7601.0 gives "Windows 7", a space, the service
                // pack text, then " (6.1.7601.0)".
                ret = ret + " (" + osInfo.Version?.ToString() + ")";
            }
            catch
            {

            }

            // Extended output puts the disk report on the lines after the version text.
            if (!extended)
            {
                return ret;
            }

            return ret + Environment.NewLine + SystemInfo;
        }

        /// <summary>
        /// Maps 9x-family minor versions 0, 10 and 90 to product names; any other minor returns
        /// empty, so the caller falls back to the platform name.
        /// </summary>
        private static string caseOfVersionWin32Windows(OperatingSystem osInfo)
        {
            var osVersionMinor = osInfo.Version.Minor;
            switch (osVersionMinor)
            {
                case 0:
                    {
                        return "Windows 95";
                    }
                case 10:
                    {
                        if ((osInfo.Version.Revision.ToString() == "2222A"))
                        {
                            return "Windows 98 Second Edition";
                        }

                        return "Windows 98";
                    }
                case 90:
                    {
                        return "Windows Me";
                    }
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Covers NT major versions 3 to 6; newer majors and unlisted minors return empty. For
        /// example, 6.2 or 10.0 produces "Win32NT" plus the service pack and version.
        /// </summary>
        private static string caseOfWin32NT(OperatingSystem osInfo)
        {
            var osVersionMajor = osInfo.Version.Major;
            switch (osVersionMajor)
            {
                case 3:
                    {
                        return "Windows NT 3.51";
                    }
                case 4:
                    {
                        return "Windows NT 4.0";
                    }
                case 5:
                    {
                        switch (osInfo.Version.Minor)
                        {
                            case 0:
                                {
                                    return "Windows 2000";
                                }
                            case 1:
                                {
                                    return "Windows XP";
                                }
                            case 2:
                                {
                                    return "Windows Server 2003";
                                }
                        }

                        break;
                    }
                case 6:
                    {
                        switch (osInfo.Version.Minor)
                        {
                            case 0:
                                {
                                    return "Windows Vista";
                                }
                            case 1:
                                {
                                    return "Windows 7";
                                }
                        }

                        break;
                    }
            }

            return String.Empty;
        }

        #endregion

        /// <summary>
        /// Recomputed on every read, so each access enumerates drives again and shows current free
        /// space.
        /// </summary>
        public static string SystemInfo
        {
            get { return getSystemInfo(); }
        }

        #region System Info

        /// <summary>
        /// The header line is always present. If drive enumeration throws, drives listed before the
        /// failure stay in the report and the rest are dropped.
        /// </summary>
        private static string getSystemInfo()
        {
            StringBuilder sb = new StringBuilder();

            try
            {

                sb.AppendLine("Disk information:");
                foreach (System.IO.DriveInfo d in System.IO.DriveInfo.GetDrives())
                {
                    AppendDriveInfo(sb, d);
                }
            }
            catch (Exception)
            {

            }

            return sb.ToString();
        }

        private static void AppendDriveInfo(StringBuilder sb, DriveInfo d)
        {
            // Only ready, fixed drives are listed; removable, network, optical and not-ready
            // drives are skipped.
            if (!d.IsReady || d.DriveType != DriveType.Fixed)
            {
                return;
            }

            sb.AppendLine(String.Format("Drive {0}", d.Name));
            sb.AppendLine(String.Format("  Volume label: {0}", d.VolumeLabel));
            sb.AppendLine(String.Format("  File system: {0}", d.DriveFormat));

            // Byte counts are divided by 1024 twice, truncating to whole mebibytes, then formatted
            // with group separators and right-aligned in 15 characters. Example: 500,107,862,016
            // bytes gives 476,940 MB.
            sb.AppendLine(String.Format("  Total size of drive:            {0, 15} MB ", (d.TotalSize / 1024 / 1024).ToString("0,0")));
            sb.AppendLine(String.Format("  Total available space:          {0, 15} MB", (d.TotalFreeSpace / 1024 / 1024).ToString("0,0")));
            sb.AppendLine(String.Format("  Available space to current user:{0, 15} MB", (d.AvailableFreeSpace / 1024 / 1024).ToString("0,0")));

        }

        #endregion

        /// <summary>
        /// UseShellExecute lets the OS open the URL with its default handler; on .NET Core and
        /// later its default is false, and Process.Start would then look for an executable named by
        /// the URL.
        /// </summary>
        public static void OpenInBrowser(string targetUrl)
        {
            Process.Start(new ProcessStartInfo(targetUrl) { UseShellExecute = true });
        }

    }
}
