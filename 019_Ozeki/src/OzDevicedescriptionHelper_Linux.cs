/*
 * Describes the Linux host for the device-description singleton. The constructor reads the CPU
 * architecture from /proc/cpuinfo, the distribution name from /etc/lsb-release or /etc/os-release,
 * and the model name, and caches them in fields that the overrides then return. A distribution
 * name containing "Raspbian" marks the device as embedded and replaces the model with the
 * device-tree model string. TakeOver installs an instance through SetInstance, so all parsing
 * happens once, at that point.
 */
using System;
using System.IO;
using System.Linq;
using Mono.Unix;
using Mono.Unix.Native;

namespace Ozeki
{
    public class OzDevicedescriptionHelper_Linux : OzDeviceDescriptionHelper
    {
        private string _versionName;
        private OzHardwareCategory _category;
        private string _model;
        private CPUPlatform _arch;

        public static void TakeOver()
        {
            SetInstance(new OzDevicedescriptionHelper_Linux());
        }

        public override DateTime GetOsInstallationDate()
        {
            return DateTime.MinValue;
        }

        public string GetHDDSerialNumber()
        {
            return string.Empty;
        }

        public override OzHardwareCategory GetDeviceType()
        {
            return _category;
        }

        /// <summary>
        /// Order matters: _versionName must be set before the Raspbian test, and
        /// CheckRaspberryModel runs after _model is filled so it can overwrite it. Errors reading
        /// /proc/cpuinfo in ParseArch are not caught and propagate out of the constructor.
        /// </summary>
        public OzDevicedescriptionHelper_Linux()
        {
            ParseArch();
            _versionName = ParseOS();
            // Calls the base implementation explicitly, because the GetModelName override returns
            // _model, which is still null here.
            _model = base.GetModelName();
            _category = OzHardwareCategory.DesktopPC;
            if (_versionName.Contains("Raspbian"))
            {
                _category = OzHardwareCategory.EmbeddedPC;
                CheckRaspberryModel();
            }
        }

        private void CheckRaspberryModel()
        {
            try
            {
                // A null result or any exception leaves _model as the constructor set it, since
                // every exception is swallowed below.
                var file = ZenbeNex.Open("/proc/device-tree/model");
                if (file == null)
                {
                    return;
                }
                _model = file.ReadToEnd();

            }
            catch
            {
            }
        }

        protected override string GetVersionName()
        {
            return _versionName;
        }

        public override OsType OsType
        {
            get { return OsType.Linux; }
        }

        public override string GetModelName()
        {
            return _model;
        }

        public override CPUPlatform CPUArchitecture
        {
            get { return _arch; }
        }


        private string ParseLSBRelease()
        {
            return ParseInfoFile("/etc/lsb-release", "DISTRIB_DESCRIPTION");
        }

        private string ParseOSRelease()
        {
            return ParseInfoFile("/etc/os-release", "PRETTY_NAME");
        }

        /// <summary>
        /// Returns the text after the first '=' on the first line containing key, with no trimming,
        /// so quotes stay: the line DISTRIB_DESCRIPTION="Example Linux" yields "Example Linux" with
        /// its surrounding quotes. A missing file, no matching line, or a line without '=' yields
        /// "Linux".
        /// </summary>
        private string ParseInfoFile(string path, string key)
        {
            var versionName = "Linux";
            if (!File.Exists(path))
                return versionName;

            var lines = File.ReadLines(path).ToList();

            if (lines == null)
                return versionName;

            foreach (var line in lines)
            {
                if (line.Contains(key))
                {
                    var list = line.Split('=');
                    if (list == null || list.Length <= 1)
                        return versionName;

                    return list[1];
                }
            }
            return versionName;
        }

        private string ParseOS()
        {
            var versionName = ParseLSBRelease();

            // "Linux" is the fallback of ParseInfoFile, so it means lsb-release gave no name and
            // os-release is tried next; if that also fails, "Linux" is returned.
            if (versionName == "Linux")
                versionName = ParseOSRelease();

            return versionName;
        }

        /// <summary>
        /// Scans the "model name" lines of cpuinfo. A name containing "armv6" or "armv7" means 32-bit
        /// ARM, and any other name containing "arm" maps to ARM64. The 32-bit test must come first
        /// because those names also contain "arm".
        /// </summary>
        private void ParseArch()
        {
            // Starting from Unknown lets the check after the scan tell whether any ARM name
            // matched. Model-name lines without "arm" are passed over, so on other CPUs the scan
            // reaches the end and the framework value is used.
            _arch = CPUPlatform.Unknown;
            using (StreamReader sr = new StreamReader("/proc/cpuinfo"))
            {
                if (sr != null)
                {
                    var line = string.Empty;
                    while (!sr.EndOfStream)
                    {
                        line = sr.ReadLine();
                        if (line.Contains("model name"))
                        {
                            if (line.ToLower().Contains("armv7") || line.ToLower().Contains("armv6"))
                            {
                                _arch = CPUPlatform.Armhf;
                                break;
                            }

                            if (line.ToLower().Contains("arm"))
                            {
                                _arch = CPUPlatform.Arm;
                                break;
                            }
                        }
                    }
                }
            }

            if (_arch == CPUPlatform.Unknown)
            {
                // if not found return with platform available from framework
                _arch = base.CPUArchitecture;
            }
        }

        protected override string GetSystemInfo()
        {
            return string.Empty;
        }
    }
}
