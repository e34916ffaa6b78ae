/*
 * Unpacks a PHP distribution zip embedded in the executing assembly into the executable's folder,
 * then rewrites php.ini so its paths point at this installation. UnpackResources does nothing when
 * the php8.3.0 folder already exists there. Otherwise it writes the zip to disk, unzips it in
 * place and deletes it after a successful unzip, then calls updatePHPIni. PhpExe and PhpCgiExe
 * build paths into that same folder. A three-value enum is also declared in the TimeZoneConverter
 * namespace.
 */
using Ozeki.Web.Php;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using TimeZoneConverter;

namespace Ozeki
{
    public class OzPHP_ResourceManager
    {
        /// <summary>
        /// Folder of the running executable; both the zip and the extracted php8.3.0 folder are
        /// placed here.
        /// </summary>
        private static readonly string dllTargetDir = Path.GetDirectoryName(ZenbeNex.Exefile);

        /// <summary>
        /// phpZip is matched as a substring of manifest resource names; dirName is the folder the
        /// zip is expected to contain, and it is also the marker checked before unpacking.
        /// </summary>
        private const string phpZip = "php8.3.0.zip",dirName = "php8.3.0";


        public static void UnpackResources()
        {
            // Get the assembly that contains the embedded resource
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();

            // Determine if the resources should be unpacked
            if (!ShouldUnpackDLLs(dllTargetDir))
            {
                // This return also skips the php.ini rewrite, so php.ini is patched only on the
                // run that extracts the folder.
                return;
            }

            // Unpack PHP
            OzLogger.Log(Loader_PHP_Win.LogSource, LogLevel.Info, "Unpacking PHP resources...");

            // Enumerable.First throws InvalidOperationException when no resource name contains the
            // zip name, and that exception reaches the caller.
            var resourcePath = GetResourcePath(phpZip);
            if (!string.IsNullOrEmpty(resourcePath))
            {
                OzLogger.Log(Loader_PHP_Win.LogSource, LogLevel.Info, "Unpacking PHP resources...");
                var phpPath = Path.Combine(dllTargetDir, phpZip);
                // UnpackResource logs its own errors instead of throwing, so the php.ini step
                // below still runs after a failed extraction.
                UnpackResource(assembly, resourcePath, phpPath);
            }
            OzLogger.Log(Loader_PHP_Win.LogSource, LogLevel.Info, "Finished unpacking PHP resources.");
            updatePHPIni();
        }

        private static void updatePHPIni()
        {
            // Update php.ini
            OzLogger.Log(Loader_PHP_Win.LogSource, LogLevel.Info, "Updateding php.ini.");

            // Relies on the extracted archive providing php.ini inside dirName; ReadAllText throws
            // if it is absent.
            string phpIniPath = System.IO.Path.Combine(dllTargetDir, dirName, "php.ini");
            string content = System.IO.File.ReadAllText(phpIniPath);

            string tmpDir = Path.Combine(ZenbeNex.DataDir, "Temp", "PHP");
            ZenbeNex.CreateDirIfNe(tmpDir);

            string logDir = Path.Combine(ZenbeNex.LogDir, "PHP");
            ZenbeNex.CreateDirIfNe(logDir);
            string phpLocationDir = Path.Combine(dllTargetDir, dirName);

            // Backslashes become forward slashes to match the ini's path style, so
            // C:\App\Data\Temp\PHP is written as C:/App/Data/Temp/PHP; string.Replace is ordinal
            // and case-sensitive.
            content = content.Replace("c:/wamp64/tmp", tmpDir.Replace("\\", "/"));
            content = content.Replace("c:/wamp64/logs", logDir.Replace("\\", "/"));
            content = content
                .Replace("c:/wamp64/bin/php/php8.3.0", phpLocationDir.Replace("\\", "/"));

            System.IO.File.WriteAllText(phpIniPath, content);
        }

        public static string PhpExe()
        {
            return Path.Combine(dllTargetDir, dirName, "php.exe");
        }

        public static string PhpCgiExe()
        {
            return Path.Combine(dllTargetDir, dirName, "php-cgi.exe");
        }

        private static bool ShouldUnpackDLLs(string targetDir)
        {
            string dir = Path.Combine(targetDir, dirName);
            // Only the folder's existence is checked, so a partially extracted folder also counts
            // as unpacked.
            return !System.IO.Directory.Exists(dir);
        }

        private static string GetResourcePath(string resourceName)
        {
            // Find the first resource of the executing assembly whose name contains resourceName
            return System.Reflection.Assembly.GetExecutingAssembly()
                .GetManifestResourceNames()
                .First(x => x.Contains(resourceName));
        }

        private static bool TryGetResourceStream(System.Reflection.Assembly assembly,
            string resourcePath, 
            out System.IO.Stream stream)
        {
            // Set stream to null
            stream = null;
            // Check for empty resourcePath
            if (string.IsNullOrEmpty(resourcePath))
            {
                return false;
            }
            try
            {
                stream = assembly.GetManifestResourceStream(resourcePath);
                return true;
            }
            catch
            {
                stream = null;
            }

            return false;
        }

        private static void UnpackResource(System.Reflection.Assembly assembly, string resourcePath, string path)
        {
            try
            {
                System.IO.Stream stream;
                if (!TryGetResourceStream(assembly, resourcePath, out stream))
                {
                    OzLogger.Log(
                        Loader_PHP_Win.LogSource, 
                        LogLevel.Error, 
                        "Could not load resource " + resourcePath
                        );
                    return;
                }

                // Convert stream to byte array
                byte[] data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);

                // Write the stream to the file
                using (FileStream file = new FileStream(path, FileMode.Create))
                {
                    file.Write(data, 0, data.Length);
                }

                string targetDirectory = Path.GetDirectoryName(path);

                List<string> list = new List<string>();
                // Extracts beside the zip; the zip is deleted only when TryUnZip reports success,
                // otherwise it stays on disk.
                if (OzZip.TryUnZip(path, targetDirectory, out list))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the exception is not rethrown.
                OzLogger.Log(Loader_PHP_Win.LogSource, LogLevel.Error, ex.Message);
            }
        }
    }
}
namespace TimeZoneConverter
{
 public enum LinkResolution
 {
  Default,
  Canonical,
  Original
 }
}
