/*
 * Describes a Linux device, with all values computed once in the constructor: CPU architecture
 * from /proc/cpuinfo, OS name from release files, and a model and hardware category. An OS name
 * containing "Raspbian" marks the device as embedded and replaces the model with the device-tree
 * model text. Every other OS is a desktop PC with the base class model. The getters return these
 * stored fields, and the installation date and disk serial number return the fixed values MinValue
 * and empty.
 */
using System;
using System.IO;
using System.Linq;

namespace DalraVel
{
    public class OzDevicedescriptionHelper_Linux : OzDeviceDescriptionHelper
    {
        private string _versionName;
        private OzHardwareCategory _category;
        private string _model;
        private CPUPlatform _arch;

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
        /// _versionName must be set before the Raspbian test below, which decides both the category
        /// and the source of the model.
        /// </summary>
        public OzDevicedescriptionHelper_Linux()
        {
            ParseArch();
            _versionName = ParseOS();
            _model = base.GetModelName();
            _category = OzHardwareCategory.DesktopPC;
            if (_versionName.Contains("Raspbian"))
            {
                _category = OzHardwareCategory.EmbeddedPC;
                // On such a device, this model text, the embedded category and an Arm or Armhf
                // architecture are what CyneTraWindows.IsRunningOnPi checks.
                CheckRaspberryModel();
            }
        }

        /// <summary>
        /// Any read failure is swallowed, and the model keeps the base class value.
        /// </summary>
        private void CheckRaspberryModel()
        {
            try
            {
                using (StreamReader sr = new StreamReader("/proc/device-tree/model"))
                {
                    _model = sr.ReadToEnd();
                }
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
            get
            {
                return OsType.Linux;
            }
        }

        public override string GetModelName()
        {
            return _model;
        }

        public override CPUPlatform CPUArchitecture
        {
            get
            {
                return _arch;
            }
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
        /// Returns the text after the first '=' on the first line that contains key anywhere. It
        /// returns "Linux" when the file is missing, no line matches, or the matching line has no
        /// '='. Quotes are kept: PRETTY_NAME="Example Linux 1.0" yields "\"Example Linux 1.0\"".
        /// </summary>
        private string ParseInfoFile(string path, string key)
        {
            string defaultValue = "Linux";
            if (File.Exists(path))
            {
                var data = File.ReadLines(path).ToList();
                if (data != null)
                {
                    foreach (var s in data)
                    {
                        if (s.Contains(key))
                        {
                            string[] props = s.Split('=');
                            if (props != null && props.Length > 1)
                                return props[1];
                            else
                                return defaultValue;
                        }
                    }
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// "Linux" doubles as the not-found marker, so os-release is read only when lsb-release
        /// gives nothing usable.
        /// </summary>
        private string ParseOS()
        {
            string os = ParseLSBRelease();
            if (os == "Linux")
            {
                os = ParseOSRelease();
            }
            return os;
        }

        /// <summary>
        /// Checks every model name line in /proc/cpuinfo. "armhf" is tested before "arm" because
        /// any text containing "armhf" also contains "arm". Unlike the CommonOS scan, a
        /// non-matching model name line does not stop the loop. If nothing matches, the base class
        /// CPUArchitecture value is used.
        /// </summary>
        private void ParseArch()
        {
            _arch = CPUPlatform.Unknown;
            using (StreamReader sr = new StreamReader("/proc/cpuinfo"))
            {
                if (sr != null)
                {
                    string lineInfo = string.Empty;
                    while (!sr.EndOfStream)
                    {
                        lineInfo = sr.ReadLine();
                        if (lineInfo.Contains("model name"))
                        {
                            if (lineInfo.ToLower().Contains("armhf"))
                            {
                                _arch = CPUPlatform.Armhf;
                                break;
                            }
                            if (lineInfo.ToLower().Contains("arm"))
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
                _arch = base.CPUArchitecture;
            }
        }
    }
}
