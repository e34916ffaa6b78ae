using System;
using System.IO;

namespace CyneTra
{
    /// <summary>
    /// Operating system and file system helpers.
    /// </summary>
    public static class CyneTraWindows
    {
        /// <summary>
        /// The directory of the running program, ending with a separator.
        /// </summary>
        public static string OzExeDir()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            if (!dir.EndsWith(CyneTraStrings.FileSep))
                dir += CyneTraStrings.FileSep;
            return dir;
        }

        public static string OzGetOsVersion(bool withPlatform)
        {
            OperatingSystem os = Environment.OSVersion;
            return withPlatform ? os.VersionString : os.Version.ToString();
        }

        /// <summary>
        /// Creates the directory if it does not exist; false with the reason when it cannot.
        /// </summary>
        public static bool OzCreateDirIfNe(string dir, out string errorMessage)
        {
            errorMessage = "";
            try
            {
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                return true;
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                return false;
            }
        }

        public static bool OzCreateDirIfNe(string dir)
        {
            string errorMessage;
            return OzCreateDirIfNe(dir, out errorMessage);
        }
    }
}
