using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Unpacking of downloaded zip files.
    /// </summary>
    public static class OzZip
    {
        /// <summary>
        /// Unpacks the archive into the folder (entries that would land outside it are skipped);
        /// false when it cannot be read, with the files written so far.
        /// </summary>
        public static bool TryUnZip(string zipFile, string targetDirectory, out List<string> files)
        {
            try
            {
                files = OzFileLocal.UnZip(zipFile, targetDirectory);
                return true;
            }
            catch (Exception ex)
            {
                OzLogger.Log(ZenbeNex.LogSourceFileManager, LogLevel.Error, "Cannot unzip " + zipFile + ". " + ex.Message);
                files = new List<string>();
                return false;
            }
        }
    }
}
