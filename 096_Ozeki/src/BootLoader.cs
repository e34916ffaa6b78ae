/*
 * Prepares and starts a hosted application inside this process. First it applies pending uninstall
 * and install jobs recorded in text files, and removes folders under the common directory that no
 * longer hold a references.*.txt file. Then it builds a load list from the .ini files and launches
 * the entry assembly's Main by reflection. The list passes through a fixed chain of steps
 * (comments, explicit entries, ignore list, duplicate library folders, upgrade to the newest
 * version folder) and is saved as a compiled file before anything is loaded. Assemblies and native
 * libraries requested later are found through resolve handlers that share two static caches; these
 * handlers are attached before loading and stay attached until Main returns. Stop and
 * WaitForExecutionFinished coordinate with the running Main through a ManualResetEvent that exists
 * only once launch has been reached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using System.Threading;
namespace Ozeki
{
    /// <summary>
    /// Boot loader:
    /// - 1st stage bootloader works in Ozeki Starter,
    /// - 2nd stage in this file
    /// - Entry assembly if specified
    /// - Dlls
    /// 
    /// What is loaded in 2nd stage?
    /// - Entry assembly
    /// - Assemblies in boot.ini file (sample content below)
    /// 
    /// How 2nd stage (boot loader) is loaded?
    /// By Ozeki Starter (=1st stage bootloader)
    /// 
    /// Boot ini file may contain 3 types assemblies:
    ///  1. By default we do not need to specify anything explicitedly, all assemblies are selected to load by the bootloader.
    ///  2. Prefix with ! means that the assembly is a special case. Useful if an assembly with higher version is required intendioanally.
    ///  3. Prefix with # means comment, assembly is ignored in 2nd state bootloader. 
    ///     In such case the assembly can be loaded by an extension. 
    ///     Hint: This bundle is also a dlls list used from Ozeki 7. Version numbers does not need to be specified at all, see version number override below.
    ///     What is the difference between 2nd and 3rd state bootloader? 2nd state boot loader looks for the assembly in Ozeki 7 APP installation directory instead of looking into Common directory. 
    ///      
    /// Version number override:
    /// When a version of an assembly is added to boot.ini, it is possible to specify for this 2nd stage bootloader 
    /// (below) to search for later version of the assembly in common folder maintained by Ozeki 7 Ozeki Store backend.
    /// This feature allows updating (shared) assemblies without changing boot.ini records. Thus, there is no need 
    /// to make any changes in entry assembly to update a third party assembly.
    /// 
    /// Sample boot.ini file:
    /// #System.Memory, Version=10.0.0.0, Culture=neutral, PublicKey=cc7b13ffcd2ddd51 (Not loaded in boot ini file)
    /// System.Collections, Version=10.0.0.0, Culture=neutral, PublicKey=b03f5f7f11d50a3a
    /// System.Private.CoreLib, Version=10.0.0.0, Culture=neutral, PublicKey=7cec85d7bea7798e
    /// System.Runtime, Version=10.0.0.0, Culture=neutral, PublicKey=b03f5f7f11d50a3a
    /// Ozeki.MMS, Version=7.3.212.1985, Culture=neutral, PublicKey=156e79ffc09c67d5
    /// Ozeki.Media.Mp4, Version=2.0.7.0, Culture=neutral, PublicKey=null
    /// Ozeki.Media.MessagingInterface, Version=7.0.160.1309, Culture=neutral, PublicKey=null
    /// </summary>
    public partial class BootLoader
    {
        /// <summary>
        /// Source tag passed to every log call in this class.
        /// </summary>
        public const string LogSource = "BootLoader";

        /// <summary>
        /// Arguments handed to the entry assembly's Main. They must be set before Boot reaches
        /// launch, and an empty array is replaced there by a single background switch.
        /// </summary>
        public static string[] Args;

        /// <summary>
        /// Set by loadEntryAssembly. It stays null when no .exe entry exists or its .dll could not
        /// be loaded, and then launch and StopBoot do nothing.
        /// </summary>
        private static Assembly _entryAssembly;
        /// <summary>
        /// Loaded assemblies keyed by file name without extension, e.g. Foo.Bar for
        /// C:\x\Foo.Bar.dll. The resolve handler looks up the simple name before the first comma,
        /// so the two only meet when the file name equals the assembly name. It is created in
        /// takeOverAssemblyResolution, and loadDll relies on it existing.
        /// </summary>
        private static Dictionary<string, Assembly> _dllChache;
        /// <summary>
        /// Created just before Main is invoked and set when Main returns or throws; null means
        /// launch was never reached.
        /// </summary>
        private static ManualResetEvent _executionFinished = null;
        /// <summary>
        /// Native library handles keyed by the exact name the runtime asked for; all of them are
        /// freed when native resolution is unset.
        /// </summary>
        private static Dictionary<string, IntPtr> _unmanagedDllChache;

        /// <summary>
        /// Runs the whole boot sequence and only returns after the launched Main has returned. Any
        /// exception escaping Work is logged at information level, not rethrown.
        /// </summary>
        public static void Start()
        {
            OzLogger.Log(LogSource, LogLevel.Information, "Main process started");
            OzLogger.Log(LogSource, LogLevel.Information, "Using directory: " + ZenbeNex.StarterAssemblyDir);

            try
            {
                Work();
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Information, "Main process exception. " + ex.Message + " " + ex.StackTrace);
            }

            OzLogger.Log(LogSource, LogLevel.Information, "Main process stopped");
        }

        /// <summary>
        /// Order matters: the uninstall and install jobs and the folder cleanup finish before Boot
        /// loads anything, so the files they delete or replace are not yet held open by this
        /// process.
        /// </summary>
        private static void Work()
        {
            UninstallLeftoverFiles();
            ReplaceOldFilesWithNewOnes();
            ReferencesBasedCleanup();
            Boot();
        }

        /// <summary>
        /// Deletes each top-level folder under the common directory that has no references.*.txt
        /// file directly inside it; a folder with at least one such file is kept.
        /// </summary>
        public static void ReferencesBasedCleanup()
        {
            string extensionsBaseDir = ZenbeNex.CommonDir();
            if (!Directory.Exists(extensionsBaseDir)) return;
            foreach (string extensionsDir in Directory.GetDirectories(extensionsBaseDir, "*", SearchOption.TopDirectoryOnly))
            {
                // These three name patterns are always kept, whatever reference files they hold.
                if (extensionsDir.EndsWith("ChatClientHome")) continue;
                if (extensionsDir.EndsWith("DesktopShortcuts")) continue;
                if (extensionsDir.Contains("PHP.Ozeki")) continue;

                deleteDirIfNoReference(extensionsDir);
            }
        }

        /// <summary>
        /// Any failure while listing or deleting is swallowed, and the folder is simply left for a
        /// later start.
        /// </summary>
        private static void deleteDirIfNoReference(string extensionsDir)
        {
            try
            {
                var refFiles = Directory.GetFiles(extensionsDir, "references.*.txt", SearchOption.TopDirectoryOnly);
                if (refFiles.Length > 0) return;

                Directory.Delete(extensionsDir, recursive: true);
            }
            catch { }
        }

        /// <summary>
        /// Both resolve handlers are attached before the first load so that dependencies of the
        /// loaded assemblies go through the caches. launchEntryAssembly blocks until Main returns,
        /// and the finally detaches the handlers and frees native handles even when an earlier step
        /// throws.
        /// </summary>
        public static void Boot()
        {
            try
            {
                OzLogger.Log(LogSource, LogLevel.Information, "Loading Ozeki 2nd stage...");

                takeOverAssemblyResolution();
                takeOverUnmanagedDllResolution();

                // The entry assembly is loaded before the other dlls, so a matching .dll entry
                // later in the list is skipped by loadDll's cache check.
                string[] assemblies = loadAssembliesFromBootIniFiles();
                loadEntryAssembly(assemblies);
                loadDlls(assemblies);

                launchEntryAssembly();
            }
            finally
            {
                unsetAssemblyResolution();
                unsetUnmanagedDllResolution();
                OzLogger.Log(LogSource, LogLevel.Information, "Assembly resolution is unset.");
            }
        }

        /// <summary>
        /// Builds the final load list. Example: lines #A, !B, C and D, with D in ignore.ini, give
        /// the regular list [C] plus the explicit list [B], so the result is [C, B]. Explicit
        /// entries skip the ignore check and the version upgrade, so they keep exactly the version
        /// folder written in the file, and they are placed after all regular entries.
        /// </summary>
        private static string[] loadAssembliesFromBootIniFiles()
        {
            string bootDir = ZenbeNex.StarterAssemblyDir;
            string[] assemblies = getAssembliesFromAllBootInis();

            OzLogger.Log(LogSource, LogLevel.Information, $"{bootDir} boot ini set contains {assemblies.Length} referenced assemblies");

            // An empty list only causes a warning; the later steps then produce an empty list and
            // no entry assembly is found.
            if (assemblies.Length == 0)
            {
                string bootFile = Path.Combine(bootDir, "Boot");
                OzLogger.Log(LogSource, LogLevel.Warning, "Cannot find any boot.ini file in Boot directory: " + bootFile);
            }

            // A missing ignore.ini gives an empty array, so nothing is skipped.
            string[] ignored = getIgnoredAssemblies(Path.Combine(bootDir, "ignore.ini"));
            // Comments are removed first, so a line such as #!x is dropped instead of being taken
            // as an explicit entry.
            assemblies = filterCommentedLines(assemblies);
            assemblies = filterExplicitAssemblies(assemblies, out var explicitAssemblies);
            assemblies = filterIgnoredEntries(assemblies, ignored);
            // Entries for the same library folder are collapsed before the upgrade, so each
            // library is upgraded once.
            assemblies = filterLowerVersions(assemblies);
            assemblies = updateDllVersionNumbersToLatest(assemblies);
            explicitAssemblies = filterLowerVersions(explicitAssemblies);

            List<string> assemblyList = new List<string>();
            assemblyList.AddRange(assemblies);
            assemblyList.AddRange(explicitAssemblies);

            string[] assemblyListWithLatestVersions = assemblyList.ToArray();
            logAssembliesToLoad(assemblyListWithLatestVersions);
            // Written after all filtering, so the file shows exactly the list this start tries to
            // load, in order.
            writeCompiledBootIniToDataDir(assemblyListWithLatestVersions);
            return assemblyListWithLatestVersions;
        }

        /// <summary>
        /// Joins boot.ini in the starter directory with every *.ini directly inside its Boot
        /// subfolder, main file first, and drops exact duplicate lines across both sources.
        /// </summary>
        private static string[] getAssembliesFromAllBootInis()
        {
            string starterDir = ZenbeNex.StarterAssemblyDir; 

            string[] mainIniAssemblies = getAssemblies(starterDir, "boot.ini");
            string[] bootDirAssemblies = getAssemblies(Path.Combine(starterDir, "Boot"), "*.ini");

            string[] assemblies = new string[mainIniAssemblies.Length + bootDirAssemblies.Length];
            Array.Copy(mainIniAssemblies, assemblies, mainIniAssemblies.Length);
            Array.Copy(bootDirAssemblies, 0, assemblies, mainIniAssemblies.Length, bootDirAssemblies.Length);
            return assemblies.Distinct().ToArray();
        }

        /// <summary>
        /// Returns every line of every file matching the pattern in that folder, with duplicates
        /// removed; blank lines stay as entries. A missing folder or no matching file gives an
        /// empty array.
        /// </summary>
        private static string[] getAssemblies(string bootDir, string search)
        {
            if (!Directory.Exists(bootDir)) return new string[0];

            string[] files = Directory.GetFiles(bootDir, search, SearchOption.TopDirectoryOnly);
            if (files.Length == 0) return new string[0];

            List<string> lines = new List<string>();

            foreach (string file in files)
            {
                string[] content = File.ReadAllLines(file);
                lines.AddRange(content);
            }

            return lines.Distinct().ToArray();
        }

        /// <summary>
        /// Each line is one entry to skip; see filterIgnoredEntries for how lines are matched.
        /// </summary>
        private static string[] getIgnoredAssemblies(string ignoreIniPath)
        {
            if (!File.Exists(ignoreIniPath)) return new string[0];

            return File.ReadAllLines(ignoreIniPath);
        }

        /// <summary>
        /// Tries the data directory first, then the app-data one. Only the second failure is
        /// logged, with the second path. With a starter assembly named Starter the file is
        /// boot.ini.Starter.compiled.
        /// </summary>
        private static void writeCompiledBootIniToDataDir(string[] assemblies)
        {
            string bootDir = getBootIniCompiledPath(ZenbeNex.DataDir);
            if (tryWrite(bootDir, assemblies, out Exception ex)) return;

            bootDir = getBootIniCompiledPath(ZenbeNex.DataDirAppData);
            if (tryWrite(bootDir, assemblies, out ex)) return;

            OzLogger.Log(LogSource, LogLevel.Information, "Cannot create " + bootDir + ": " + ex.Message);
        }

        /// <summary>
        /// Reports failure through the return value and the out exception instead of throwing, so
        /// the caller can try another location.
        /// </summary>
        private static bool tryWrite(string path, string[] contents, out Exception exception)
        {
            exception = null;

            try
            {
                File.WriteAllLines(path, contents);
                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        private static string getBootIniCompiledPath(string dir)
        {
            return Path.Combine(dir, "boot.ini." + ZenbeNex.StarterAssemblyName + ".compiled");
        }

        /// <summary>
        /// Takes the first entry ending in .exe, ignoring case, and loads the .dll with the same
        /// base name from the same folder: C:\app\v1.0\Host.exe becomes C:\app\v1.0\Host.dll. Any
        /// later .exe entries are not used.
        /// </summary>
        private static void loadEntryAssembly(string[] assemblies)
        {
            OzLogger.Log(LogSource, LogLevel.Information, "Loading entry assembly: ");
            OzLogger.Log(LogSource, LogLevel.Information, "--------------------------------------------------------------");

            string entryAssemblyPath = assemblies.FirstOrDefault(p => p.ToLowerInvariant().EndsWith(".exe"));

            if (entryAssemblyPath == null)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not find entry assembly. No assembly found with extension '.exe'.");
                return;
            }

            string dllPath = Path.Combine(Path.GetDirectoryName(entryAssemblyPath), Path.GetFileNameWithoutExtension(entryAssemblyPath) + ".dll");

            OzLogger.Log(LogSource, LogLevel.Information, "Loading entry assembly: " + dllPath);
            _entryAssembly = loadDll(dllPath);

            OzLogger.Log(LogSource, LogLevel.Information, "--------------------------------------------------------------");
        }

        /// <summary>
        /// Loads only entries ending in .dll, in list order, so regular entries come before
        /// explicit ones. A failing dll is logged and the rest still load.
        /// </summary>
        private static void loadDlls(string[] assemblyListWithLatestVersions)
        {
            OzLogger.Log(LogSource, LogLevel.Information, "Loading dlls: ");
            OzLogger.Log(LogSource, LogLevel.Information, "--------------------------------------------------------------");

            string[] dllsToLoad = assemblyListWithLatestVersions.Where(p => p.ToLowerInvariant().EndsWith(".dll")).ToArray();

            OzLogger.Log(LogSource, LogLevel.Information, "Assemblies to load: " + dllsToLoad.Length);

            foreach (string dll in dllsToLoad)
            {
                try
                {
                    loadDll(dll);
                }
                catch (Exception ex)
                {
                    OzLogger.Log(LogSource, LogLevel.Error, "Error while loading " + dll + " " + ex.Message);
                }
            }

            OzLogger.Log(LogSource, LogLevel.Information, "--------------------------------------------------------------");
        }

        /// <summary>
        /// Logs the entry count and then one line per entry, between separator lines.
        /// </summary>
        private static void logAssembliesToLoad(string[] assemblies)
        {
            OzLogger.Log(LogSource, LogLevel.Information, "Boot ini: ");
            OzLogger.Log(LogSource, LogLevel.Information, "--------------------------------------------------------------");

            OzLogger.Log(LogSource, LogLevel.Information, "Assemblies to load: " + assemblies.Length);

            foreach (string assembly in assemblies)
            {
                OzLogger.Log(LogSource, LogLevel.Information, assembly);
            }

            OzLogger.Log(LogSource, LogLevel.Information, "--------------------------------------------------------------");
        }

        // No column if comment is at the beginning
        private static string[] filterCommentedLines(string[] lines)
        {
            List<string> list = new List<string>();

            foreach (string line in lines)
            {
                // Only a # in the very first column counts; a line with spaces before the # stays
                // in the list.
                if (line.StartsWith("#")) continue;
                list.Add(line);
            }

            return list.ToArray();
        }

        // Explicidly ! set assemblies in the boot ini content (list) - these are moved to the end of the list
        // All other assemblies are intended to be loaded in the order of the boot ini content (list)
        private static string[] filterExplicitAssemblies(string[] lines, out string[] explicitAssemblies)
        {
            List<string> selected = new List<string>();
            List<string> notSelected = new List<string>();

            foreach (string line in lines)
            {
                // TrimStart removes every leading !, so !!x also becomes x.
                if (line.StartsWith("!"))
                {
                    selected.Add(line.TrimStart('!'));
                }
                else
                {
                    notSelected.Add(line);
                }
            }

            explicitAssemblies = selected.ToArray();
            return notSelected.ToArray();
        }

        /// <summary>
        /// A line is skipped only when it equals an ignore.ini line exactly, including case and any
        /// trailing spaces; partial names do not match.
        /// </summary>
        private static string[] filterIgnoredEntries(string[] lines, string[] ignored)
        {
            List<string> list = new List<string>();

            foreach (string line in lines)
            {
                if (!ignored.Contains(line))
                {
                    list.Add(line);
                }
                else
                {
                    OzLogger.Log(LogSource, LogLevel.Information, "Skipping: " + line);
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Keeps an entry only when no entry kept earlier shares both the folder above its version
        /// folder and its file name, so the first listed version of a library wins. Example:
        /// C:\c\Lib\v2.0\Lib.dll followed by C:\c\Lib\v1.0\Lib.dll gives the prefix C:\c\Lib\ for
        /// both, and only the v2.0 entry stays.
        /// </summary>
        private static string[] filterLowerVersions(string[] assemblies)
        {
            List<string> list = new List<string>();

            foreach (string assembly in assemblies)
            {
                string assemblyName = Path.GetFileName(assembly);
                string assemblyDir = Path.GetDirectoryName(assembly);
                var index = assemblyDir.LastIndexOf(Path.DirectorySeparatorChar);
                // index + 1 keeps the trailing separator, so C:\c\Lib\ does not also match
                // C:\c\LibX\. When there is no separator the prefix is empty and only the file
                // name is compared.
                string assemblyDirEndsWithDirSep = assemblyDir.Substring(0, index + 1);

                var firstOrDefault = list.FirstOrDefault(x => x.StartsWith(assemblyDirEndsWithDirSep) && x.EndsWith(assemblyName));
                if (firstOrDefault == null)
                {
                    list.Add(assembly);
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Reads the version from the folder that holds the file: C:\c\Lib\v2.1\Lib.dll gives 2.1.
        /// If that folder path has no separator, or its last segment does not parse after trimming
        /// a leading v, the result is 1.0.0.
        /// </summary>
        private static Version getVersionFromPath(string assemblyDir)
        {
            assemblyDir = Path.GetDirectoryName(assemblyDir);
            var index = assemblyDir.LastIndexOf(Path.DirectorySeparatorChar);

            if (index < 0) return new Version(1, 0, 0);
            if (!Version.TryParse(assemblyDir.Substring(index + 1, assemblyDir.Length - index - 1).TrimStart('v'), out Version version)) return new Version(1, 0, 0);

            return version;
        }

        /// <summary>
        /// Loads a file into the default load context and caches it by file name without extension.
        /// It returns null when the file is missing, when the name is already cached, or when
        /// loading throws. A repeated name from another folder is therefore not loaded and gives
        /// null, not the cached assembly.
        /// </summary>
        private static Assembly loadDll(string assemblyPath)
        {
            try
            {
                if (!File.Exists(assemblyPath))
                {
                    OzLogger.Log(LogSource, LogLevel.Error, "Cannot find assembly to load: " + assemblyPath);
                    return null;
                }

                string assemblyFile = Path.GetFileNameWithoutExtension(assemblyPath);
                if (_dllChache.ContainsKey(assemblyFile))
                {
                    OzLogger.Log(LogSource, LogLevel.Information, "Assembly already loaded: " + assemblyPath);
                    return null;
                }

                Assembly dll = AssemblyLoadContext.Default.LoadFromAssemblyPath(assemblyPath);
                logAssemblyName(dll, assemblyPath);
                logReferencedAssemblies(dll);
                // The cache entry is added only after loading and logging have succeeded.
                _dllChache.Add(assemblyFile, dll);

                return dll;
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Cannot load assembly: " + assemblyPath + " " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Appends (Signed) to the log line when the assembly carries a non-empty public key.
        /// </summary>
        private static void logAssemblyName(Assembly dll, string assemblyPath)
        {
            var asn = dll.GetName();
            byte[] pk = asn.GetPublicKey();
            string signed = "";

            if (pk.Length > 0)
            {
                signed += " (Signed)";
            }

            OzLogger.Log(LogSource, LogLevel.Information, $"Assembly loaded: " + assemblyPath + signed);
        }

        /// <summary>
        /// Looks up the Main method of the Program type in the entry assembly, public or not,
        /// static or instance, declared on that type only, and invokes it synchronously on this
        /// thread.
        /// </summary>
        private static void launchEntryAssembly()
        {
            if (_entryAssembly == null)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Cannot invoke 2nd stage. Entry assembly not found.");
                return;
            }

            Type programType = _entryAssembly.GetType("Ozeki.Program");

            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic
                       | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

            MethodInfo methodInfo = programType.GetMethod("Main", flags);

            if (methodInfo == null)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Cannot invoke 2nd stage. Main method in entry assembly not found.");
                return;
            }

            // The event is created here and not earlier, so Stop and WaitForExecutionFinished do
            // nothing until Main is about to run.
            _executionFinished = new ManualResetEvent(false);

            try
            {
                // With no arguments the app is started with the single switch /background.
                if (Args.Length == 0)
                {
                    Args = new string[] { "/background" };
                }

                // For a static Main the target argument is ignored. Args is wrapped in an object
                // array so that it arrives as Main's single string[] parameter.
                methodInfo.Invoke(programType, new object[] { Args });
            }
            catch (Exception ex)
            {
                // Exceptions thrown inside Main arrive wrapped by reflection, so logException
                // walks the inner exceptions to log the actual cause.
                logException("Exception in 2nd stage.", ex);
                OzLogger.Log(LogSource, LogLevel.Error, ex.StackTrace);
            }
            finally
            {
                // Set in finally, so a thread waiting in WaitForExecutionFinished is released even
                // when Main throws.
                _executionFinished.Set();
            }
        }

        /// <summary>
        /// Logs the exception and then each inner exception recursively, with a growing index: an
        /// outer error with one inner error logs [0] and [1]. Recursion stops at the first null.
        /// </summary>
        private static void logException(string errorMessage, Exception ex, int innerExCount = 0)
        {
            if (ex == null) return;

            OzLogger.Log(LogSource, LogLevel.Error, "[" + innerExCount + "] " + errorMessage + " " + ex.Message.Trim());
            logException(errorMessage, ex.InnerException, innerExCount = innerExCount + 1);
        }

        /// <summary>
        /// install.txt under the install directory lists pending file replacements; nothing happens
        /// when it is absent.
        /// </summary>
        public static void ReplaceOldFilesWithNewOnes()
        {
            string installDir = ZenbeNex.InstallDir();
            string installTxtPath = Path.Combine(installDir, "install.txt");
            if (!File.Exists(installTxtPath)) return;

            OzLogger.Log(LogSource, LogLevel.Information, "Install jobs found in install.txt");
            lockAndProcessInstallTxt(installDir, installTxtPath);
        }

        /// <summary>
        /// Opens install.txt with FileShare.None so that only one process applies the jobs. When
        /// every job succeeds, the whole install directory is deleted, temp files included.
        /// Otherwise only the failed lines are written back for the next start.
        /// </summary>
        private static void lockAndProcessInstallTxt(string installDir, string installTxtPath)
        {
            try
            {
                FileStream locker = new FileStream(installTxtPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                renameFiles(ZenbeNex.readTxtLines(locker), out List<string> newLines);
                
                if (newLines.Count == 0)
                {
                    // The stream is closed before the delete so the open handle on install.txt
                    // does not block removing its directory.
                    locker.Close();
                    Directory.Delete(installDir, true);
                    return;
                }

                ZenbeNex.writeLinesToStream(locker, newLines);
                locker.Close();
            }
            catch (IOException)
            {
                // An IOException here is taken to mean another process holds the lock, so this
                // start waits for that process instead of repeating the jobs.
                OzLogger.Log(LogSource, LogLevel.Error, "Install jobs are performed by another process. Waiting for 10 seconds.");

                WaitUntilIntallTxtProcessed(installTxtPath);

                OzLogger.Log(LogSource, LogLevel.Error, "Install jobs are completed by another process.");
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Install jobs cannot be completed. " + ex.Message);
            }
        }

        /// <summary>
        /// Each line must have the form "temp path" "original path": two quoted paths separated by
        /// one space. A matching job deletes the original and moves the temp file into its place.
        /// Only jobs that fail during the delete or move are kept; lines that do not match, or
        /// whose temp file is gone, are dropped.
        /// </summary>
        private static void renameFiles(List<string> installTxtLines, out List<string> installTxtLinesNew)
        {
            installTxtLinesNew = new List<string>();

            // Example: "C:\i\a.tmp" "C:\app\a.dll" gives TempPath C:\i\a.tmp and OriginalPath
            // C:\app\a.dll.
            Regex regex = new Regex("^\"(?<TempPath>.*)\" \"(?<OriginalPath>.*)\"$");

            foreach (string line in installTxtLines)
            {
                OzLogger.Log(LogSource, LogLevel.Information, "Processing install job " + line);
                Match match = regex.Match(line);
                if (match.Success)
                {
                    string tempPath = match.Groups["TempPath"].Value;
                    if (File.Exists(tempPath))
                    {
                        string orginalPath = match.Groups["OriginalPath"].Value;
                        try
                        {
                            if (File.Exists(orginalPath))
                            {
                                // The original is deleted first because File.Move without an
                                // overwrite flag throws when the target exists.
                                File.Delete(orginalPath);
                            }
                            File.Move(tempPath, orginalPath);
                        }
                        catch (Exception ex)
                        {
                            OzLogger.Log(LogSource, LogLevel.Error, "Error while processing install job " + line + ". " + ex.Message);
                            installTxtLinesNew.Add(line);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Polls every 200 ms for up to 10000 ms, which is at most 50 tries. It returns once
        /// install.txt is gone or can be opened exclusively, meaning the other process has released
        /// it. On timeout it returns silently, so the caller's completion message is logged either
        /// way.
        /// </summary>
        private static void WaitUntilIntallTxtProcessed(string installTxtPath)
        {
            const int TIMEOUT_MS = 10000;
            const int WAIT_INTERVAL_MS = 200;

            int totalWaited = 0;

            while (File.Exists(installTxtPath) && totalWaited < TIMEOUT_MS)
            {
                try
                {
                    using (var stream = File.Open(installTxtPath, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        break;
                    }
                }
                catch (IOException)
                {
                    Thread.Sleep(WAIT_INTERVAL_MS);
                    totalWaited += WAIT_INTERVAL_MS;
                }
            }
        }

        /// <summary>
        /// The cache is created before the handler is attached, so the handler never sees it null.
        /// AssemblyResolve is raised only after the runtime's own binding has failed.
        /// </summary>
        private static void takeOverAssemblyResolution()
        {
            _dllChache = new Dictionary<string, Assembly>();
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        private static void unsetAssemblyResolution()
        {
            AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
        }

        /// <summary>
        /// Resolution order: the cache by simple name, then refusal of satellite .resources
        /// assemblies, then the requesting assembly's own folder, then a recursive search two
        /// levels above that folder. A null RequestingAssembly ends in the catch below and returns
        /// null.
        /// </summary>
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // One resolve at a time: two threads asking for the same assembly would otherwise both miss the cache and the second get null.
            lock (_dllChache) {
            if (resolveKnownAssembly(sender, args, out string assemblyFileName, out Assembly assembly)) return assembly;

            if (assemblyFileName.EndsWith(".resources"))
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Loading resource assembly is not supported: " + assemblyFileName + ". Name: " + args.Name + ", Requesting assembly: " + args.RequestingAssembly?.ToString());
                return null;
            }

            try
            {
                // Example: a request for Bar coming from C:\c\Foo\v1.2\Foo.dll first tries
                // C:\c\Foo\v1.2\Bar.dll.
                string path = Path.GetDirectoryName(args.RequestingAssembly.Location);
                string dllPath = Path.Combine(path, assemblyFileName + ".dll");
                OzLogger.Log(LogSource, LogLevel.Information, "Resolving (path): " + assemblyFileName + " " + path);

                if (assemblyFileNotFound(sender, ref dllPath, assemblyFileName, path))
                {
                    return null;
                }

                OzLogger.Log(LogSource, LogLevel.Information, "Loading: " + dllPath);
                // loadDll caches the result, so a later request for the same name is served from
                // the cache.
                return loadDll(dllPath);
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not load: " + assemblyFileName + " " + ex.Message);
                return null;
            }
            }
        }

        /// <summary>
        /// Returns true when no file could be found. On a miss it searches from two folders above
        /// the requesting one, e.g. C:\c\Foo\v1.2\..\.., which is C:\c. Through ref it replaces
        /// dllPath with the found file, moved to its newest version folder.
        /// </summary>
        private static bool assemblyFileNotFound(object sender, ref string dllPath, string assemblyFile, string path)
        {
            if (File.Exists(dllPath)) return false;

            OzLogger.Log(LogSource, LogLevel.Warning, "Assembly not found (requested location): " + dllPath);
            string dllSearchRoot = Path.Combine(path, "..", "..");

            dllPath = searchFor(dllSearchRoot, assemblyFile + ".dll");

            if (dllPath == null || !File.Exists(dllPath))
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Assembly not found: " + dllPath + ". Sender: " + sender.ToString() + ". At: " + Environment.StackTrace.ToString());
                return true;
            }

            return false;
        }

        private static bool resolveKnownAssembly(object sender, ResolveEventArgs args, out string assemblyFileName, out Assembly assembly)
        {
            assemblyFileName = args.Name.Contains(',') ? args.Name.Substring(0, args.Name.IndexOf(',')) : args.Name;


            if (_dllChache.ContainsKey(assemblyFileName))
            {
                OzLogger.Log(LogSource, LogLevel.Information, "Resolving (cache): " + assemblyFileName);
                assembly = _dllChache[assemblyFileName];
                return true;
            }

            assembly = null;
            return false;
        }

        /// <summary>
        /// Logs each reference's name, version, culture and public key token, the token as
        /// dash-separated hex bytes.
        /// </summary>
        private static void logReferencedAssemblies(Assembly a)
        {
            foreach (var refA in a.GetReferencedAssemblies())
            {
                OzLogger.Log(LogSource, LogLevel.Information, string.Format("---> Referenced assembly: Name={0}, Version={1}, Culture={2}, PublicKey token={3}",
                    refA.Name, refA.Version, refA.CultureInfo.Name, BitConverter.ToString(refA.GetPublicKeyToken())));
            }
        }

        /// <summary>
        /// ResolvingUnmanagedDll is raised for the default context only after the runtime's own
        /// native probing has failed.
        /// </summary>
        private static void takeOverUnmanagedDllResolution()
        {
            _unmanagedDllChache = new Dictionary<string, IntPtr>();
            AssemblyLoadContext.Default.ResolvingUnmanagedDll += default_ResolvingUnmanagedDll;
        }

        /// <summary>
        /// Freeing runs after Main has returned, since Boot calls this from its finally.
        /// </summary>
        private static void unsetUnmanagedDllResolution()
        {
            AssemblyLoadContext.Default.ResolvingUnmanagedDll -= default_ResolvingUnmanagedDll;

            foreach (var item in _unmanagedDllChache)
            {
                OzLogger.Log(LogSource, LogLevel.Information, "Freeing native library: " + item.Key);
                NativeLibrary.Free(item.Value);
            }
        }

        /// <summary>
        /// This event gives no search path, so null is passed, and the log shows it as an empty
        /// string.
        /// </summary>
        private static IntPtr default_ResolvingUnmanagedDll(Assembly assembly, string libraryName)
        {
            return resolveNativeLibraryUsingCache(libraryName, assembly, null);
        }

        /// <summary>
        /// Only non-zero handles are cached, so a failed lookup is retried on the next request for
        /// that name.
        /// </summary>
        private static IntPtr resolveNativeLibraryUsingCache(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
        {
            if (_unmanagedDllChache.TryGetValue(libraryName, out IntPtr p))
            {
                OzLogger.Log(LogSource, LogLevel.Information, "Loading native library (cache): " + libraryName);
                return p;
            }

            p = resolveNativeLibrary(libraryName, assembly, searchPath);
            if (p == IntPtr.Zero) return IntPtr.Zero;

            _unmanagedDllChache.TryAdd(libraryName, p);
            return p;
        }

        /// <summary>
        /// Searches only the folder of the assembly that asked for the library, then loads it with
        /// NativeLibrary.TryLoad. Any failure returns IntPtr.Zero, so the runtime carries on as if
        /// the library were unresolved.
        /// </summary>
        private static IntPtr resolveNativeLibrary(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
        {
            string searchDir = Path.GetDirectoryName(assembly.Location);
            OzLogger.Log(LogSource, LogLevel.Information, "Resolving native library: " + libraryName + ". Search path: " + searchPath.ToString() + ", Searching dir: " + searchDir);

            string dllPath = resolveNativeLibrary(searchDir, libraryName);
            // File.Exists returns false for null, so a platform without file-name rules also ends
            // here.
            if (!File.Exists(dllPath))
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not resolve native library: " + libraryName);
                return IntPtr.Zero;
            }

            OzLogger.Log(LogSource, LogLevel.Information, "Loading native library: " + dllPath);

            IntPtr nativeLib;
            if (!NativeLibrary.TryLoad(dllPath, out nativeLib))
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not load native library: " + libraryName);
                return IntPtr.Zero;
            }

            OzLogger.Log(LogSource, LogLevel.Information, "Native library loaded: " + dllPath);
            return nativeLib;
        }

        /// <summary>
        /// A rooted name is returned unchanged. Otherwise only Windows and Linux have file-name
        /// rules, and any other platform yields null.
        /// </summary>
        private static string resolveNativeLibrary(string searchDir, string libraryName)
        {
            if (Path.IsPathRooted(libraryName))
            {
                return libraryName;
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return resolveNativeLibraryPathWindows(searchDir, libraryName);
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return resolveNativeLibraryPathLinux(searchDir, libraryName);
            }

            return null;
        }

        /// <summary>
        /// Tries the exact name first, then the name with .dll appended unless it already ends in
        /// .dll or .exe: sqlite3 tries sqlite3, then sqlite3.dll.
        /// </summary>
        private static string resolveNativeLibraryPathWindows(string searchDir, string libraryName)
        {
            string file = Path.Combine(searchDir, libraryName);
            if (File.Exists(file)) return file;

            if (!libraryName.EndsWith(".dll") && !libraryName.EndsWith(".exe"))
            {
                string dllFile = Path.Combine(searchDir, libraryName + ".dll");
                if (File.Exists(dllFile)) return dllFile;
            }

            return null;
        }

        /// <summary>
        /// Names that already contain .so are tried as given and then with a lib prefix. Every name
        /// is then tried with .so appended, and with lib in front and .so appended: ssl tries
        /// ssl.so, then libssl.so. The lib prefix is skipped when the name contains a directory
        /// separator.
        /// </summary>
        private static string resolveNativeLibraryPathLinux(string searchDir, string libraryName)
        {
            if (libraryName.EndsWith(".so") || libraryName.Contains(".so."))
            {
                string file = Path.Combine(searchDir, libraryName);
                if (File.Exists(file)) return file;

                string libPrefixedFile = Path.Combine(searchDir, "lib" + libraryName);
                if (!libraryName.Contains(Path.DirectorySeparatorChar) && File.Exists(libPrefixedFile)) return libPrefixedFile;
            }

            string soFile = Path.Combine(searchDir, libraryName + ".so");
            if (File.Exists(soFile)) return soFile;

            string libSoFile = Path.Combine(searchDir, "lib" + libraryName + ".so");
            if (!libraryName.Contains(Path.DirectorySeparatorChar) && File.Exists(libSoFile)) return libSoFile;

            return null;
        }

        /// <summary>
        /// Does nothing before launch or after Main has finished; WaitOne(0) only tests the event
        /// and does not block. It asks the app to stop and returns at once, and callers wait with
        /// WaitForExecutionFinished.
        /// </summary>
        public static void Stop()
        {
            if (_executionFinished == null) return;
            if (_executionFinished.WaitOne(0)) return;

            OzLogger.Log(LogSource, LogLevel.Information, "Main process stopping...");
            StopBoot();
        }

        /// <summary>
        /// Blocks without a timeout until Main returns; it returns at once if launch never created
        /// the event.
        /// </summary>
        public static void WaitForExecutionFinished()
        {
            if (_executionFinished == null) return;
            _executionFinished.WaitOne();
        }

        /// <summary>
        /// Invokes a Stop method on the same Program type, if there is one, passing null arguments.
        /// Any failure, including a missing type, is only logged.
        /// </summary>
        private static void StopBoot()
        {
            try
            {
                if (_entryAssembly == null) return;
                Type programType = _entryAssembly.GetType("Ozeki.Program");

                BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic
                           | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

                MethodInfo methodInfo = programType.GetMethod("Stop", flags);
                if (methodInfo == null) return;

                methodInfo.Invoke(programType, null);
            }
            catch (Exception ex)
            {
                logException("Error while calling stop.", ex);
            }
        }

        /// <summary>
        /// uninstall.txt lists one file path per line to delete before boot.
        /// </summary>
        public static void UninstallLeftoverFiles()
        {
            string uninstallDir = ZenbeNex.UninstallDir();
            string uninstallTxtPath = Path.Combine(uninstallDir, "uninstall.txt");
            if (!File.Exists(uninstallTxtPath)) return;

            OzLogger.Log(LogSource, LogLevel.Information, "Uninstall jobs found in uninstall.txt");
            lockAndProcessUninstallTxt(uninstallDir, uninstallTxtPath);
        }

        /// <summary>
        /// Uses the same locking and rewrite scheme as the install jobs. Any failure, including a
        /// lock held by another process, is only logged, and boot goes on without waiting.
        /// </summary>
        private static void lockAndProcessUninstallTxt(string uninstallDir, string uninstallTxtPath)
        {
            try
            {
                FileStream locker = new FileStream(uninstallTxtPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                deleteFiles(ZenbeNex.readTxtLines(locker), out List<string> newLines);

                if (newLines.Count == 0)
                {
                    locker.Close();
                    Directory.Delete(uninstallDir, true);
                    return;
                }

                ZenbeNex.writeLinesToStream(locker, newLines);
                locker.Close();
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Uninstall jobs could not be managed. " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes each listed file that exists, then its folder if that folder has become empty.
        /// Lines for files that are already gone are dropped; only failed deletions are kept for
        /// the next start.
        /// </summary>
        private static void deleteFiles(List<string> uninstallTxtLines, out List<string> uninstallTxtLinesNew)
        {
            uninstallTxtLinesNew = new List<string>();

            foreach (string line in uninstallTxtLines)
            {
                if (File.Exists(line))
                {
                    try
                    {
                        OzLogger.Log(LogSource, LogLevel.Information, "Deleting file " + line);
                        File.Delete(line);
                        ZenbeNex.DeleteDirectoryIfEmpty(Path.GetDirectoryName(line), true);
                    }
                    catch (Exception ex)
                    {
                        OzLogger.Log(LogSource, LogLevel.Error, "Could not delete file " + line + " " + ex.Message);
                        uninstallTxtLinesNew.Add(line);
                    }
                }
            }
        }

        /// <summary>
        /// Maps each path to its newest available version folder, keeping list order and length.
        /// </summary>
        private static string[] updateDllVersionNumbersToLatest(string[] dlls)
        {
            OzLogger.Log(LogSource, LogLevel.Information, "Updating version numbers for " + dlls.Length + " dlls.");

            List<string> list = new List<string>();
            foreach (var dll in dlls)
            {
                list.Add(setToLatestVersion(dll));
            }

            return list.ToArray();
        }

        /// <summary>
        /// Treats the second-to-last path segment as a version folder and picks the highest
        /// strictly greater sibling version folder that holds the same file name. Example:
        /// C:\c\Lib\v1.0\Lib.dll, with sibling folders v1.2 and v2.0 where v2.0 lacks Lib.dll,
        /// becomes C:\c\Lib\v1.2\Lib.dll. Paths whose parent folder does not parse as a version
        /// come back unchanged.
        /// </summary>
        private static string setToLatestVersion(string dll)
        {
            string dllOrig = dll;
            string[] folders = dll.Split(Path.DirectorySeparatorChar);
            if (folders.Length < 2) return dll;
            string assemblyName = folders[folders.Length - 1];
            string assemblyVersion = folders[folders.Length - 2];

            Version currVersion;

            // Replace removes every v, not just a leading one. Versions compare numerically, so
            // 1.10 ranks above 1.9.
            bool isOk = Version.TryParse(assemblyVersion.Replace("v", ""), out currVersion);
            if (!isOk) return dll;

            string rootSubpath = assemblyVersion + Path.DirectorySeparatorChar + assemblyName;
            // root keeps its trailing separator, e.g. C:\c\Lib\ in the example above.
            string root = dll.Substring(0, dll.Length - rootSubpath.Length);

            var lst = ZenbeNex.ListSubDirs(root);
            string maxDll = dll;
            Version maxVersion = currVersion;
            foreach (var item in lst)
            {
                Version possiblyNewVersion;
                isOk = Version.TryParse(item.Replace("v", ""), out possiblyNewVersion);
                if (!isOk || possiblyNewVersion <= maxVersion) continue;

                string possiblyNew = Path.Combine(root, item, assemblyName);
                if (!File.Exists(possiblyNew)) continue;

                maxDll = possiblyNew;
                maxVersion = possiblyNewVersion;
            }

            if (dllOrig != maxDll)
            {
                OzLogger.Log(LogSource, LogLevel.Information, "Original dll updated: " + dllOrig + " to " + maxDll);
            }
            return maxDll;
        }

        /// <summary>
        /// Finds the first file with that name under the root, then moves it to its newest version
        /// folder with setToLatestVersion. It returns null when nothing is found.
        /// </summary>
        private static string searchFor(string searchroot, string assemblyName)
        {
            OzLogger.Log(LogSource, LogLevel.Information, "Searching for: " + assemblyName + " in " + searchroot);
            string foundPath = FindRecursive(searchroot, assemblyName);

            if (foundPath == null)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Assembly not found: " + assemblyName + " in " + searchroot);
                return null;
            }

            string foundPathMax = setToLatestVersion(foundPath);

            OzLogger.Log(LogSource, LogLevel.Information, "Found: " + foundPathMax);
            return foundPathMax;
        }

        /// <summary>
        /// Searches depth-first, compares file names ignoring case, and returns the first hit.
        /// Files of the current folder are checked before its subfolders, and each subfolder's
        /// files are checked before descending into it. An exception ends the search at this level
        /// and returns null; one raised in a deeper call is caught there, so this loop goes on.
        /// </summary>
        private static string FindRecursive(string sDir, string assemblyName)
        {
            try
            {
                foreach (string f in Directory.GetFiles(sDir, "*.*"))
                {
                    if (Path.GetFileName(f).ToLowerInvariant() == assemblyName.ToLowerInvariant())
                    {
                        return f;
                    }
                }

                foreach (string d in Directory.GetDirectories(sDir))
                {
                    foreach (string f in Directory.GetFiles(d, "*.*"))
                    {
                        if (Path.GetFileName(f).ToLowerInvariant() == assemblyName.ToLowerInvariant())
                        {
                            return f;
                        }
                    }

                    string res = FindRecursive(d, assemblyName);
                    if (res != null)
                    {
                        return res;
                    }
                }
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Error while searching in dir: " + sDir + "." + ex.Message);
            }

            return null;
        }
    }
}
