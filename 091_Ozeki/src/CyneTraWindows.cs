using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Ozeki
{
    /// <summary>
    /// Many useful methods to store common tasks used by our software for Windows and Mono platform.
    /// </summary>
    public static class CyneTraWindows
    {
        #region Start and Stop codes

        /// <summary>
        /// The service is already started by Start() method.
        /// </summary>
        public const int SERVICE_STARTED = 0;

        /// <summary>
        /// Run Stop() then Start().
        /// </summary>
        public const int SERVICE_ALREADY_RUNNING = 1;

        /// <summary>
        /// Can be started by Start() method.
        /// </summary>
        public const int SERVICE_STOPPED = 2;

        /// <summary>
        /// New version, our software cannot distinguish the state of the services due to the architecture of the target platform (Linux).
        /// </summary>
        public const int SERVICE_UNKNOWN = 3;

        #endregion

        #region Platform codes

        public const string PLATFORM_Windows = "Windows";
        public const string PLATFORM_Linux = "Linux";
        public const string PLATFORM_Android = "Android";

        public static OsType GetPlatform() 
        {
            return OzDeviceDescriptionHelper.Instance.OsType;
        }

        #endregion

        private static bool mono;
        static CyneTraWindows()
        {
            // Mono is detected by the presence of this runtime type, checked once per process.
            mono = Type.GetType("Mono.Runtime") != null;
        }

        /// <summary>
        /// Checks if the current OS is Windows or not.
        /// </summary>
        /// <returns>True if the SW is not running on Windows.</returns>
        public static bool IsRunningOnUnixLikeSystem()
        {
            // Every non-Windows OsType counts, including Android, OSX and iOS.
            return !IsRunningOnWindows();
        }

        /// <summary>
        /// Checks if the current OS is RPi or not.
        /// </summary>
        /// <returns>True if running on RPi.</returns>
        public static bool IsRunningOnPi()
        {
            if (OzDeviceDescriptionHelper.Instance == null)
            {
                return false;
            }

            // All three conditions must hold: EmbeddedPC, one of the two listed ARM values, and a
            // model name containing "Raspberry Pi" (case-sensitive).
            if (OzDeviceDescriptionHelper.Instance.GetDeviceType() == OzHardwareCategory.EmbeddedPC)
            {
                if (OzDeviceDescriptionHelper.Instance.CPUArchitecture == CPUPlatform.Arm 
                    || OzDeviceDescriptionHelper.Instance.CPUArchitecture == CPUPlatform.Armhf)
                {
                    if (OzDeviceDescriptionHelper.Instance.GetModelName().Contains("Raspberry Pi"))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true if the current OS is Linux.
        /// </summary>
        public static bool IsRunningOnLinux()
        {
            if (OzDeviceDescriptionHelper.Instance == null)
            {
                // This falls back to CommonOS when the device helper is not available yet.
                return CommonOS.Os == OsType.Linux;
            }

            return OzDeviceDescriptionHelper.Instance.OsType == OsType.Linux;
        }

        /// <summary>
        /// Returns true if the current OS is Windows, whether it's Windows x86 or Windows x64.
        /// </summary>
        public static bool IsRunningOnWindows()
        {
            if (OzDeviceDescriptionHelper.Instance == null)
            {
                // This uses the same fallback as IsRunningOnLinux, so the two can disagree only if
                // CommonOS and the helper disagree.
                return CommonOS.Os == OsType.Win;
            }

            return OzDeviceDescriptionHelper.Instance.OsType == OsType.Win;
        }

        /// <summary>
        /// Returns true if the current OS is Xamarin (in other words: Android, Mac or iOS).
        /// </summary>
        public static bool IsRunningOnXamarin()
        {
            if (OzDeviceDescriptionHelper.Instance == null)
            {
                return false;
            }

            return IsRunningOnAndroid() || IsRunningOnMac() || IsRunningOniOS();
        }

        #region DEPRECATED

        /// <summary>
        /// Checks whether Mono is still supported or not. Official solution for Linux-like OS is .NET Core
        /// </summary>
        [Obsolete("Use IsRunningOnUnixLikeSystem() instead.")]
        public static bool IsRunningOnMono()
        {
            return mono;
        }

        /// <summary>
        /// Deprecated, wil be removed.
        /// </summary>
        public static bool IsRunningOnAndroid()
        {
            if (OzDeviceDescriptionHelper.Instance == null)
            {
                return false;
            }

            return OzDeviceDescriptionHelper.Instance.OsType == OsType.Android;
        }

        /// <summary>
        /// Deprecated, wil be removed.
        /// </summary>
        public static bool IsRunningOniOS()
        {
            if (OzDeviceDescriptionHelper.Instance == null)
            {
                return false;
            }

            return OzDeviceDescriptionHelper.Instance.OsType == OsType.iOS;
        }

        /// <summary>
        /// Deprecated, wil be removed.
        /// </summary>
        public static bool IsRunningOnMac()
        {
            if (OzDeviceDescriptionHelper.Instance == null)
            {
                return false;
            }

            return OzDeviceDescriptionHelper.Instance.OsType == OsType.OSX;
        }

        #endregion

        /// <summary>
        /// Get the last installation date of Windows or of Linux (mostly usable on Windows).
        /// </summary>
        public static DateTime GetWindowsInstallationDateTime()
        {
            if (OzDeviceDescriptionHelper.Instance == null)
            {
                // DateTime.MinValue signals that no date could be read.
                return DateTime.MinValue;
            }

            return OzDeviceDescriptionHelper.Instance.GetOsInstallationDate();
        }

        #region OzOperationSystem

        private static string? _osVersionExtended;
        private static string? _osVersion;

        /// <summary>
        /// OS version number with more details.
        /// </summary>
        public static string OsVersionExtended
        {
            get
            {
                // A value is cached only after the helper produced it. The early "" below is not
                // cached, so a later call can still fetch the real value.
                if (_osVersionExtended != null)
                {
                    return _osVersionExtended;
                }

                if (OzDeviceDescriptionHelper.Instance == null)
                {
                    return "";
                }

                _osVersionExtended = OzDeviceDescriptionHelper.Instance.OzGetOsVersion(true);
                return _osVersionExtended;
            }
        }

        /// <summary>
        /// OS version number.
        /// </summary>
        public static string OsVersion
        {
            get
            {
                // The first result is cached for the life of the process.
                return _osVersion ??= OzDeviceDescriptionHelper.Instance.OzGetOsVersion(false);
            }
        }

        #endregion

        #region OzBrowser

        public static void OzOpenInBrowser(string targetUrl)
        {
            // UseShellExecute must be true on .NET Core to hand a URL to its default handler.
            // Otherwise the string is started as an executable.
            Process.Start(new ProcessStartInfo(targetUrl) { UseShellExecute = true });
        }

        #endregion

        #region deps.json related functions

        /// <summary>
        /// Get the package dependencies of a specified library using the deps.json file.
        /// </summary>
        public static List<DependencyResult> GetDirectPackageDeps(string depsJsonPath, string library, string rid)
        {
            var depsData = loadDepsJson(depsJsonPath);
            var targets = getTargets(depsData, ".NETCoreApp");
            var filteredLibraries = getFilteredLibraries(depsData, new string[] { "package" });

            // An empty filter result returns an empty list, but a missing file or target has
            // already thrown by this point.
            if (!filteredLibraries.Any())
            {
                return new List<DependencyResult>();
            }

            var result = new List<DependencyResult>();
            mapDependencies(library, rid, targets, filteredLibraries, result);
            return result;
        }

        /// <summary>
        /// Get all dependencies of a specified library using the deps.json file.
        /// </summary>
        /// <param name="depsJsonPath">Path to the actual deps.json.</param>
        /// <param name="library">Library which you want to get the dependencies of.</param>
        /// <param name="rid">In things like linux-x64 or win-x64. Pass an empty string to get the base ones.</param>
        /// <param name="filterTypes">Library types to include. Pass an empty array to include all.</param>
        public static List<DependencyResult> GetAllDeps(string depsJsonPath, string library, string rid, string[] filterTypes)
        {
            var depsData = loadDepsJson(depsJsonPath);
            var targets = getTargets(depsData, ".NETCoreApp");
            var filteredLibraries = getFilteredLibraries(depsData, filterTypes);

            if (!filteredLibraries.Any())
            {
                return new List<DependencyResult>();
            }

            var result = new List<DependencyResult>();
            mapDependencies(library, rid, targets, filteredLibraries, result);
            return result;
        }

        private static void mapDependencies(
            string library,
            string rid,
            Dictionary<string, Target> targets,
            Dictionary<string, Library> libraries,
            List<DependencyResult> result)
        {
            // This throws InvalidOperationException if the library is missing, including for a
            // nested dependency deep in the recursion.
            getLibrary(targets, library, out Target targetLibrary);

            // If this library has dependencies, process those library dependencies first.
            if (targetLibrary.Dependencies != null)
            {
                // Dependencies are walked depth first, so the result lists the deepest
                // dependencies before the library that needs them.
                foreach (var dependency in targetLibrary.Dependencies)
                {
                    // A dependency is skipped when any collected path already contains its name as
                    // a case-sensitive substring.
                    if (!result.Any(r => r.Path.Contains(dependency.Key)))
                    {
                        // This rebuilds the "name/version" form that deps.json uses as target
                        // keys, so the exact lookup in getLibrary can succeed.
                        mapDependencies(dependency.Key + "/" + dependency.Value, rid, targets, libraries, result);
                    }
                }
            }

            // Now process libraries specific to the target runtime.
            if (targetLibrary.RuntimeTargets != null)
            {
                foreach (var runtimeTarget in targetLibrary.RuntimeTargets)
                {
                    // Only these entries are filtered by rid and carry an AssetType. The plain
                    // runtimes below are always taken and get an empty AssetType.
                    processRuntimeOrTarget(targetLibrary.LibraryName, new KeyValuePair<string, object>(runtimeTarget.Key, runtimeTarget.Value), libraries, result, rid, true);
                }
            }

            // Lastly check the package and add those too
            if (targetLibrary.Runtimes != null)
            {
                foreach (var runtime in targetLibrary.Runtimes)
                {
                    processRuntimeOrTarget(targetLibrary.LibraryName, new KeyValuePair<string, object>(runtime.Key, runtime.Value), libraries, result);
                }
            }
        }

        /// <summary>
        /// Adds a dependency.
        /// </summary>
        private static void processRuntimeOrTarget(string libraryName, KeyValuePair<string, object> runtimeOrTarget, Dictionary<string, Library> libraries, List<DependencyResult> result, string? rid = null, bool isRuntimeTarget = false)
        {
            // Assets are added only for libraries that survived the type filter. A "project"
            // library is skipped under the "package" filter, but its dependencies are still
            // walked.
            if (!isValidLibrary(libraries, libraryName, out var chosenLibrary))
            {
                return;
            }

            if (isRuntimeTarget && !isValidRuntimeTarget(runtimeOrTarget, rid))
            {
                return;
            }

            var path = constructPath(chosenLibrary, runtimeOrTarget.Key);
            var dependencyName = Path.GetFileName(runtimeOrTarget.Key);

            // The first file with a given name wins. Runtime targets are processed before plain
            // runtimes, so a rid-specific "Foo.dll" is kept over the generic "lib/.../Foo.dll".
            if (result.Any(r => r.Path.Contains(dependencyName)))
            {
                return;
            }

            result.Add(new DependencyResult()
            {
                Path = path,
                AssetType = isRuntimeTarget ? ((RuntimeTargetDetail)runtimeOrTarget.Value).AssetType : ""
            });
        }

        private static bool isValidLibrary(Dictionary<string, Library> libraries, string libraryName, out KeyValuePair<string, Library> chosenLibrary)
        {
            chosenLibrary = libraries.FirstOrDefault(x => x.Key == libraryName);
            // FirstOrDefault on a dictionary yields a default pair with a null Key when nothing
            // matches.
            return chosenLibrary.Key != null && chosenLibrary.Value != null;
        }

        private static string constructPath(KeyValuePair<string, Library> chosenLibrary, string runtimeOrTargetKey)
        {
            // deps.json keys always use '/'. Splitting and recombining gives native separators,
            // e.g. "runtimes/win-x64/native/a.dll" becomes runtimes\win-x64\native\a.dll on
            // Windows.
            var targetKeyPath = Path.Combine(runtimeOrTargetKey.Split('/'));

            if (chosenLibrary.Value.Type == "project")
            {
                // Project libraries are expected to sit next to the executable rather than in the
                // package cache.
                return Path.Combine(ZenbeNex.ExeDir, targetKeyPath);
            }

            var libraryParts = chosenLibrary.Key.Split('/');

            // This follows the global packages folder layout with a lowercased id and the version
            // as written. "Newtonsoft.Json/13.0.1" maps to
            // ~/.nuget/packages/newtonsoft.json/13.0.1/... The key must contain a '/'.
            return Path.Combine(
                getNuGetPath(), libraryParts[0].ToLower(), libraryParts[1],
                targetKeyPath);
        }

        /// <summary>
        /// Checks if the rid contained in the runtime target is valid
        /// </summary>
        /// <remarks>Filters out runtime targets that don't match the target one</remarks>
        private static bool isValidRuntimeTarget(KeyValuePair<string, object> runtimeOrTarget, string? rid)
        {
            var targetDetail = ((RuntimeTargetDetail)runtimeOrTarget.Value);

            // An empty or null rid fails this test too, so base queries never include "win"
            // assets. A "win" target is accepted only for these three exact rids, e.g. "win10-x64"
            // is rejected here.
            if ((targetDetail.Rid == "win" && (rid != "win-x64" && rid != "win-x86" && rid != "win-arm64")))
            {
                return false;
            }

            // The match is a substring test. Rid "linux-arm64" accepts target rid "linux", but rid
            // "linux-musl-x64" does not accept target rid "linux-x64". An empty rid accepts every
            // target that got past the "win" rule.
            return string.IsNullOrEmpty(rid) || rid.Contains(targetDetail.Rid);
        }

        /// <summary>
        /// Returns the library with the given name.
        /// </summary>
        /// <exception cref="InvalidOperationException">The library could not be found.</exception>
        private static void getLibrary(Dictionary<string, Target> targets, string library, out Target targetLibrary)
        {
            // First try to get the target directly.
            if (!targets.TryGetValue(library, out var target))
            {
                // If not found, search for libraries whose key starts with the specified library and '/'.
                var matchingKey = targets.Keys.FirstOrDefault(key => key.StartsWith(library + "/"));

                if (matchingKey != null)
                {
                    // Found a library whose key starts with the library name + '/'
                    target = targets[matchingKey];
                    // A bare name such as "Foo" resolves to the first key like "Foo/1.2.3". The
                    // added '/' keeps "Foo" from matching "Foo.Bar/1.0".
                    target.LibraryName = matchingKey;
                }
                else
                {
                    // If no valid library is found at all, throw InvalidOperationException
                    throw new InvalidOperationException($"Library '{library}' not found in targets.");
                }
            }

            // If the library name has exactly 2 parts (name and version) and no name is set yet,
            // set the library name property accordingly.
            if (library.Split('/').Length == 2 && string.IsNullOrEmpty(target.LibraryName))
            {
                target.LibraryName = library;
            }

            targetLibrary = target;
        }

        /// <summary>
        /// Loads the deps.json for the application.
        /// </summary>
        private static DepsJson loadDepsJson(string depsJsonPath)
        {
            if (!ZenbeNex.FileExists(depsJsonPath))
            {
                throw new FileNotFoundException($"Deps.json file not found: {depsJsonPath}");
            }

            var depsJsonContent = ZenbeNex.ReadFile(depsJsonPath, null);

            if (string.IsNullOrEmpty(depsJsonContent))
            {
                throw new InvalidOperationException("Failed to parse deps.json");
            }

            // JSON that deserializes to null, such as the literal null, is reported like an empty
            // file.
            return JsonSerializer.Deserialize<DepsJson>(depsJsonContent) ?? throw new InvalidOperationException("Failed to parse deps.json");
        }

        /// <summary>
        /// Returns the targets from the given deps data with the given name.
        /// </summary>
        private static Dictionary<string, Target> getTargets(DepsJson depsData, string frameworkKeyword)
        {
            // This takes the first key containing the keyword, e.g. ".NETCoreApp,Version=v8.0". If
            // several match, enumeration order decides. A missing match gives a null Value and
            // throws.
            return depsData.Targets.FirstOrDefault(t => t.Key.Contains(frameworkKeyword)).Value ??  throw new InvalidOperationException("No valid target found for framework: " + frameworkKeyword);
        }

        /// <summary>
        /// Returns dependencies by type from the deps data.
        /// </summary>
        private static Dictionary<string, Library> getFilteredLibraries(DepsJson depsData, string[] filterTypes)
        {
            if (filterTypes.Length == 0)
            {
                // An empty filter means every library type. Otherwise the Type match is exact and
                // case-sensitive.
                return depsData.Libraries ?? throw new InvalidOperationException("No valid libraries found in deps.json");
            }

            return depsData.Libraries
                .Where(x => filterTypes.Contains(x.Value.Type?.ToString() ?? string.Empty))
                .ToDictionary(x => x.Key, x => x.Value);
        }

        private static string getNuGetPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nuget", "packages");
        }

        #endregion

        #region Global Platform methods

        /// <summary>
        /// Example: [ "Windows" ] 
        /// </summary>
        public static bool IsCurrentPlatformSupported(string[] platforms)
        {
            return IsPlatformSupported(GetPlatformLabels(), platforms);
        }

        /// <summary>
        /// Check whether a specific platform is in the range of the supported platforms.
        /// <para>Example: IsPlatformSupported([ "OSX", "Linux" ], [ "Windows", "Linux" ]) returns true.</para>
        /// </summary>
        public static bool IsPlatformSupported(string[] labels, string[] platforms)
        {
            // The labels check runs first, so empty labels give false even when platforms is
            // empty.
            if (labels == null || labels.Length == 0)
            {
                return false;
            }

            // An empty or null platform list means no restriction.
            if (platforms == null || platforms.Length == 0)
            {
                return true;
            }

            // The comparison ignores case, so "windows" matches PLATFORM_Windows.
            var lowerPlatforms = labels.Select(x => x.ToLowerInvariant());
            var lowerSupported = platforms.Select(x => x.ToLowerInvariant());

            foreach (var plat in lowerPlatforms)
            {
                if (lowerSupported.Contains(plat))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Get the platform labels of the current OS.
        /// </summary>
        public static string[] GetPlatformLabels()
        {
            var p = new List<string>();

            // OSX, iOS and any other OsType yield an empty array, which makes
            // IsCurrentPlatformSupported return false for them.
            switch(OzDeviceDescriptionHelper.Instance.OsType)
            {
                case OsType.Win:
                    p.Add(PLATFORM_Windows);
                    break;
                case OsType.Linux:
                    p.Add(PLATFORM_Linux);
                    break;
                case OsType.Android:
                    p.Add(PLATFORM_Android);
                    break;
            }

            return p.ToArray();
        }

        /// <summary>
        /// Get all platform labels in the whole software (at the moment);
        /// </summary>
        public static string[] GetPlatformLabelsAll()
        {
            // A new array is built on each call, so callers may change it.
            return new string[]
            {
                PLATFORM_Windows,
                PLATFORM_Linux,
                PLATFORM_Android
            };
        }

        #endregion
    }
}
