/*
 * Detects the host operating system and processor platform once, in the static constructor, and
 * exposes them through Os and CPU. It also builds readable OS version strings, a report on fixed
 * disks, and opens a target through the shell. OS detection runs GetOsVersion, which uses the
 * device description helper when an instance exists and Environment.OSVersion otherwise. Any
 * version text containing "win" in lower case selects Windows, and anything else is treated as
 * Linux. CPU detection then branches on that result, and the Linux path falls back to the
 * pointer-size rule used for Windows.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Text;

namespace DalraVel
{
    public static class CommonOS
    {
        public const int SERVICE_STARTED = 0;
        public const int SERVICE_ALREADY_RUNNING = 1;
        public const int SERVICE_STOPPED = 2;
        public const int SERVICE_UNKNOWN = 3;

        private static bool mono;
        private static bool monoChecked;
        private static OsType _os;

        /// <summary>
        /// Runs before any member of the class is first used, so Os and CPU are settled by the time
        /// a caller reads them. Both start as Unknown before detection.
        /// </summary>
        static CommonOS()
        {
            _os = OsType.Unknown;
            CPU = CPUPlatform.Unknown;

            if (GetOsVersion().ToLower().Contains("win"))
            {
                _os = OsType.Win;
            }
            else
            {
                _os = OsType.Linux;
            }

            // Only the two values the if/else can assign have a branch here.
            switch (_os)
            {
                case OsType.Win:
                    caseOfCPUWin();
                    break;
                case OsType.Linux:
                    caseOfCPULinux();
                    break;
            }
        }

        /// <summary>
        /// Uses the pointer size of the running process: 4 bytes gives X86 and 8 bytes gives X64.
        /// The result reflects whether the process is 32- or 64-bit, not the hardware.
        /// </summary>
        private static void caseOfCPUWin()
        {
            if (System.IntPtr.Size == 4)
            {
                CPU = CPUPlatform.X86;
            }
            else
            {
                CPU = CPUPlatform.X64;
            }
        }

        /// <summary>
        /// Reads /proc/cpuinfo line by line and looks only at the first "model name" line. Arm is
        /// recorded only if that line contains "arm" in any case. If the file cannot be opened, the
        /// StreamReader constructor throws and the exception leaves the static constructor.
        /// </summary>
        private static void caseOfCPULinux()
        {
            using (var sr = new StreamReader("/proc/cpuinfo"))
            {
                if (sr == null)
                {
                    caseOfCPUWin();
                    return;
                }
                string lineInfo = string.Empty;
                while (!sr.EndOfStream)
                {
                    lineInfo = sr.ReadLine();
                    if (lineInfo.Contains("model name"))
                    {
                        if (lineInfo.ToLower().Contains("arm"))
                        {
                            CPU = CPUPlatform.Arm;
                            Console.WriteLine("Detected arm architecture");
                            break;
                        }
                        // The loop stops at the first model name line whether or not it matched,
                        // so the lines for later cores are never examined.
                        break;
                    }
                }
                // No arm match, or no model name line at all, falls back to the pointer-size rule
                // and gives X86 or X64.
                if (CPU == CPUPlatform.Unknown)
                {
                    caseOfCPUWin();
                }
            }
        }

        public static OsType Os { get { return _os; } private set { _os = value; } }

        public static CPUPlatform CPU { get; private set; }

        /// <summary>
        /// Builds the OS description. When the device description helper instance exists, its text
        /// is returned directly. Otherwise Environment.OSVersion is mapped to a name for known
        /// Windows 9x and NT versions. With extended set, the fixed-disk report from SystemInfo
        /// follows after a newline.
        /// </summary>
        public static string GetOsVersion(bool extended = false)
        {
            string osVersion = string.Empty;
            if (OzDeviceDescriptionHelper.Instance != null)
            {
                osVersion = OzDeviceDescriptionHelper.Instance.OzGetOsVersion();
                if (!extended)
                {
                    return osVersion;
                }
                return osVersion + Environment.NewLine + SystemInfo;
            }
            // Any exception while reading or formatting the version is swallowed, and whatever
            // text was built so far is returned.
            try
            {
                OperatingSystem osInfo = Environment.OSVersion;

                switch (osInfo.Platform)
                {
                    case PlatformID.Win32Windows:
                        osVersion = caseOfVersionWin32Windows(osInfo);
                        break;

                    case PlatformID.Win32NT:
                        osVersion = caseOfWin32NT(osInfo);
                        break;
                }

                // Unmapped platforms or versions fall back to the platform enum name, such as
                // "Unix" or "Win32NT".
                if (string.IsNullOrEmpty(osVersion))
                {
                    osVersion += osInfo.Platform;
                }

                // After the fallback this holds whenever the platform name is non-empty, so the
                // service pack text, possibly empty, is always appended after a space. NT 6.1 with
                // "Service Pack 1" gives "Windows 7 Service Pack 1 (6.1.7601.65536)".
                if (!string.IsNullOrEmpty(osVersion))
                {
                    osVersion += " " + osInfo.ServicePack;
                }
                osVersion += " (" + osInfo.Version + ")";
            }
            catch
            {
            }

            if (!extended)
            {
                return osVersion;
            }

            return osVersion + Environment.NewLine + SystemInfo;
        }

        /// <summary>
        /// Maps the Win32Windows minor version. Only 0, 10 and 90 have names; other values return
        /// empty, so the caller falls back to the platform name.
        /// </summary>
        private static string caseOfVersionWin32Windows(OperatingSystem osInfo)
        {
            switch (osInfo.Version.Minor)
            {
                case 0:
                    return "Windows 95";

                case 10:
                    if (osInfo.Version.Revision.ToString() == "2222A")
                    {
                        return "Windows 98 Second Edition";
                    }
                    else
                    {
                        return "Windows 98";
                    }

                case 90:
                    return "Windows Me";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Majors 3 and 4 ignore the minor version, while 5 and 6 need a listed minor. Anything
        /// else, such as 6.2 or 10.0, returns empty, so Windows 10 is reported as "Win32NT"
        /// followed by the service pack and "(10.0…)".
        /// </summary>
        private static string caseOfWin32NT(OperatingSystem osInfo)
        {
            switch (osInfo.Version.Major)
            {
                case 3:
                    return "Windows NT 3.51";

                case 4:
                    return "Windows NT 4.0";

                case 5:
                    switch (osInfo.Version.Minor)
                    {
                        case 0:
                            return "Windows 2000";

                        case 1:
                            return "Windows XP";

                        case 2:
                            return "Windows Server 2003";
                    }
                    break;

                case 6:
                    switch (osInfo.Version.Minor)
                    {
                        case 0:
                            return "Windows Vista";

                        case 1:
                            return "Windows 7";
                    }
                    break;
            }
            return string.Empty;
        }

        /// <summary>
        /// Computed on every read, so each access enumerates the drives again.
        /// </summary>
        public static string SystemInfo => getSystemInfo();

        /// <summary>
        /// Only ready, fixed drives are listed. An exception during enumeration is swallowed and
        /// the text built so far is returned, which may be just the header line.
        /// </summary>
        private static string getSystemInfo()
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                sb.AppendLine("Disk information:");
                DriveInfo[] Drivers = DriveInfo.GetDrives();
                foreach (DriveInfo d in Drivers)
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
            if (!d.IsReady)
            {
                return;
            }

            if (d.DriveType != DriveType.Fixed)
            {
                return;
            }

            sb.AppendLine(String.Format("Drive {0}", d.Name));
            sb.AppendLine(String.Format("  Volume label: {0}", d.VolumeLabel));
            sb.AppendLine(String.Format("  File system: {0}", d.DriveFormat));
            // Sizes are integer-divided to whole MiB and right-aligned in 15 characters. For
            // example, 500107862016 bytes / 1024 / 1024 = 476940, and the "0,0" format prints this
            // as "476,940" in the current culture.
            sb.AppendLine(String.Format("  Total size of drive:            {0, 15} MB ", (d.TotalSize / 1024 / 1024).ToString("0,0")));
            sb.AppendLine(String.Format("  Total available space:          {0, 15} MB", (d.TotalFreeSpace / 1024 / 1024).ToString("0,0")));
            sb.AppendLine(String.Format("  Available space to current user:{0, 15} MB", (d.AvailableFreeSpace / 1024 / 1024).ToString("0,0")));
        }

        /// <summary>
        /// UseShellExecute hands the target to the system's default handler; without it, a URL
        /// would be started as if it were an executable path.
        /// </summary>
        public static void OpenInBrowser(string targetUrl)
        {
            System.Diagnostics.Process.Start(new ProcessStartInfo(targetUrl) { UseShellExecute = true });
        }
    }
}
