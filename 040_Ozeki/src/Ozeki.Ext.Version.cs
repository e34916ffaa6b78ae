/*
 * Reads the product's master version and release date from text resources embedded in this
 * assembly and stores them on OzFeatureMyComputer when CreateTypes runs. If a resource is missing
 * or cannot be parsed, the version falls back to 1.0.0 and the date to DateTime.MinValue. A
 * separate class builds a descriptor from the assembly file's version and byte size.
 */
using System;
using System.IO;
using System.Reflection;

namespace Ozeki
{
    public class Loader_Version : OzLoader
    {
        public const string FILE_NAME_MASTER_VERSION_TXT = "MasterVersion.txt";
        public const string FILE_NAME_MASTER_RELEASEDATE_TXT = "ReleaseDate.txt";

        public override void CreateTypes(object context)
        {
            OzFeatureMyComputer.MasterVersion = LoadMasterVersion();
            OzFeatureMyComputer.ReleaseDate = LoadReleaseDate();
        }

        static public Version LoadMasterVersion()
        {
            var linkToVersion = default(Version);
            if (CyneTraWindows.IsRunningOnAndroid() == false)
            {
                var ls = new VersionSupport();
                linkToVersion = OzFeatureExtensions.GetVersion(ls.GetType());
            }
            try
            {
                // A missing resource yields a null stream, which makes StreamReader throw, so
                // control reaches the catch.
                using var s = Assembly.GetExecutingAssembly().GetManifestResourceStream("Ozeki.Ext.Version.MasterVersion.txt");
                using var sr = new StreamReader(s);
                linkToVersion = new Version(sr.ReadToEnd());
            }
            catch
            {
                // Any read or parse failure gives version 1.0.0.
                linkToVersion = new Version(1, 0, 0);
            }
            return linkToVersion;
        }

        static public DateTime LoadReleaseDate()
        {
            try
            {
                using var s = Assembly.GetExecutingAssembly().GetManifestResourceStream("Ozeki.Ext.Version.ReleaseDate.txt");
                using var sr = new StreamReader(s);
                // Parsing follows the current culture's date format.
                return DateTime.Parse(sr.ReadToEnd());
            }
            catch
            {
                // MinValue stands for an unknown release date.
                return DateTime.MinValue;
            }
        }
    }

    public class VersionSupport
    {

    }

    class OzSoftwareVersionDynamics : IOzSoftwareVersion
    {
        public string GetVersionDescriptor()
        {
            var w = GetType();
            var topAssemblyLocal = w.Assembly.Location;

            // Location is empty for assemblies loaded from bytes rather than from a file.
            if (string.IsNullOrEmpty(topAssemblyLocal))
            {
                throw new FileNotFoundException("The assembly location is not accessible.");
            }

            var doStop = new FileInfo(topAssemblyLocal);
            if (!doStop.Exists)
            {
                throw new FileNotFoundException("The assembly file does not exist on disk.", topAssemblyLocal);
            }

            var arStop = System.Diagnostics.FileVersionInfo.GetVersionInfo(topAssemblyLocal);
            // FileVersion is null when the file has no version resource.
            var ueStop = arStop.FileVersion ?? "0.0.0.0";

            var fileSize = doStop.Length;
            return $"{ueStop};{fileSize}";
        }
    }
}
