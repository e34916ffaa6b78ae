/*
 * Decides whether install and upgrade routines should run by comparing the assembly versions
 * recorded in the data directory with the versions of the assemblies loaded now. On initialize,
 * the recorded versions are read from fileversions.json, or from an older boot ini listing if that
 * JSON file is absent. RunInstall and RunUpgrade check this map for the assembly that calls them.
 * When start completes, the versions of the currently loaded Ozeki and OzApp assemblies are
 * written back, the old listing file is deleted and the map is cleared. Install and upgrade calls
 * therefore need to happen after initialize and before start completes.
 */
using System.Reflection;
using System.Text.RegularExpressions;

namespace Ozeki;

[OzA_NiceTypeName("Version upgrade")]
public class OzFeatureVersionUpgrade : OzFeature
{
    private const string FileNameFileVersionsJson = "fileversions.json";

    // stored file version data located in another file
    private const string FileNameBootIniBeforeUpgradeCompiled = "boot.ini.Ozeki_Starter.beforeupgrade.compiled";

    /// <summary>
    /// This is a lazily created singleton. Instance uses double-checked locking on _sync so that
    /// concurrent first calls build only one object.
    /// </summary>
    private static OzFeatureVersionUpgrade? _instance;

    private static readonly object _sync = new();

    /// <summary>
    /// Maps an assembly name, without its extension, to the version string recorded by a previous
    /// run. An empty map means no previous record was found.
    /// </summary>
    private Dictionary<string, string> _fileVersionByName = [];

    private OzFeatureVersionUpgrade()
    {
    }

    public static OzFeatureVersionUpgrade Instance
    {
        get
        {
            if (_instance != null)
                return _instance;

            lock (_sync)
            {
                if (_instance != null)
                    return _instance;

                _instance = new OzFeatureVersionUpgrade();

                return _instance;
            }
        }
    }

    protected override void DoInitialize()
    {
        _fileVersionByName = loadFileVersions();
    }

    /// <summary>
    /// Writing the versions first means the next run sees this run's versions. Deleting the listing
    /// file stops it from being used as a fallback again. Clearing the map discards the
    /// previous-run data once start has completed.
    /// </summary>
    protected override void DoStartCompleted()
    {
        writeFileVersions();

        var bootIniBeforeUpgradeCompiledFilePath = Path.Combine(ZenbeNex.DataDir, FileNameBootIniBeforeUpgradeCompiled);
        ZenbeNex.DeleteFile(bootIniBeforeUpgradeCompiledFilePath);

        _fileVersionByName.Clear();
    }

    /// <summary>
    /// The routine runs only when the calling assembly has no recorded version at all, that is,
    /// when it appears for the first time. Exceptions thrown by the routine are logged and are not
    /// rethrown.
    /// </summary>
    public void RunInstall(string name, Action<OzLogSource> func)
    {
        try
        {
            var assembly = Assembly.GetCallingAssembly(); // caller assembly
            if (!isInstallNeeded(assembly))
                return;

            OzLogger.Log(LogSource, LogLevel.Notice, $"Running install: {name}");
            func(LogSource);
        }
        catch (Exception ex)
        {
            OzLoggerAdvanced.LogException(LogSource, ex, $"Unhandled exception occurred while running install process. Name: {name}");
        }
    }

    /// <summary>
    /// The upgrade runs only for an assembly that was recorded before, whose recorded version is
    /// below toVersion, and whose current file version is at least toVersion. Failures are logged
    /// and are not rethrown.
    /// </summary>
    public void RunUpgrade(Version toVersion, string name, Action<OzLogSource> func)
    {
        try
        {
            var assembly = Assembly.GetCallingAssembly(); // caller assembly
            if (!isUpgradeNeeded(assembly, toVersion))
                return;

            OzLogger.Log(LogSource, LogLevel.Notice, $"Running upgrade: {name}");
            func(LogSource);
        }
        catch (Exception ex)
        {
            OzLoggerAdvanced.LogException(LogSource, ex, $"Unhandled exception occurred while running upgrade process. Name: {name}");
        }
    }

    private bool isInstallNeeded(Assembly assembly)
    {
        var assemblyName = assembly.GetName().Name;
        if (_fileVersionByName.ContainsKey(assemblyName!))
            return false;

        return true;
    }

    /// <summary>
    /// Example: recorded 1.1.5, toVersion 1.2.0 and current file version 1.2.3 means the upgrade
    /// runs. A recorded 1.2.0 means it is skipped. A current file version of 1.1.9 is below the
    /// target, so it is skipped too. An assembly with no record is also skipped, because that case
    /// is an install.
    /// </summary>
    private bool isUpgradeNeeded(Assembly assembly, Version toVersion)
    {
        var assemblyName = assembly.GetName().Name;
        if (!_fileVersionByName.TryGetValue(assemblyName!, out var fileVersionString))
            return false;

        if (!Version.TryParse(fileVersionString, out var fileVersion))
        {
            OzLogger.Log(LogSource, LogLevel.Error, $"Could not parse the version string '{fileVersionString}'. Assembly: {assemblyName}");
            return false;
        }

        if (fileVersion >= toVersion)
            return false;

        if (!tryGetFileVersion(assembly, out var assemblyFileVersion))
            return false;

        if (toVersion > assemblyFileVersion)
            return false;

        return true;
    }

    /// <summary>
    /// The JSON file takes precedence. If neither source can be read, the map is empty and every
    /// caller is treated as a new install.
    /// </summary>
    private Dictionary<string, string> loadFileVersions()
    {
        if (tryLoadFileVersionsFromFileVersionsJson(out var versions))
            return versions!;

        if (tryLoadFileVersionsFromBootIniCompiled(out versions))
            return versions!;

        return [];
    }

    private bool tryLoadFileVersionsFromFileVersionsJson(out Dictionary<string, string>? versions)
    {
        versions = null;
        var fileVersionsJsonFilePath = Path.Combine(ZenbeNex.DataDir, FileNameFileVersionsJson);

        if (!File.Exists(fileVersionsJsonFilePath))
            return false;

        // If the content cannot be deserialized, the method returns false, so the boot ini listing
        // is tried next.
        if (!OzSerialize.DeserializeNJSON(ZenbeNex.ReadFile(fileVersionsJsonFilePath), out versions, out var errorMessage))
        {
            OzLogger.Log(LogSource, LogLevel.Notice, $"Could parse file versions read from the file: {FileNameFileVersionsJson}. {errorMessage}");
            return false;
        }

        OzLogger.Log(LogSource, LogLevel.Notice, $"File versions loaded from file: {FileNameFileVersionsJson}");

        return true;
    }

    /// <summary>
    /// Only lines under the Ozeki common directory are used. The folder just above the file name
    /// holds the version with a leading "v".
    /// </summary>
    private bool tryLoadFileVersionsFromBootIniCompiled(out Dictionary<string, string>? versions)
    {
        versions = null;
        var bootIniBeforeUpgradeCompiledFilePath = Path.Combine(ZenbeNex.DataDir, FileNameBootIniBeforeUpgradeCompiled);
        if (!File.Exists(bootIniBeforeUpgradeCompiledFilePath))
            return false;

        if (!ZenbeNex.ReadFileLines(bootIniBeforeUpgradeCompiledFilePath, out var lines, out _))
            return false;

        versions = [];
        foreach (var line in lines)
        {
            if (!isOzekiCommonDir(line))
                continue;

            // Example: _temp\dependencytemp\Ozeki\Common\v1.1.5\Ozeki.Base.dll

            var parts = line.Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);
            // A line with fewer than two path segments has no version folder, so it is skipped.
            if (parts.Length < 2)
                continue;

            var name = parts[^1];           // Ozeki.Base.dll
            var folder = parts[^2];         // v1.1.5
            var assemblyName = Path.GetFileNameWithoutExtension(name); // Ozeki.Base

            // Parse errors and duplicate names are caught here. Examples are a folder like "v1.2",
            // which has no build part for ToString(3), or an assembly name that has already been
            // added. Each failure only logs a warning, and the first entry for a name is kept.
            try
            {
                var version = System.Version.Parse(folder.TrimStart('v')); // 1.1.5
                versions.Add(assemblyName, version.ToString(3));
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Warn, $"Could not determine file version from the file path: {line}. {ex.Message}");
            }
        }

        OzLogger.Log(LogSource, LogLevel.Notice, $"File versions loaded from file: {FileNameBootIniBeforeUpgradeCompiled}");

        return true;
    }

    /// <summary>
    /// Only assembly names that start with "Ozeki" or "OzApp" are collected, and versions are
    /// stored with three components. TryAdd keeps the first assembly when two share a name.
    /// </summary>
    private Dictionary<string, string> loadFileVersionsFromLoadedAssemblies()
    {
        var binFileVersionByName = new Dictionary<string, string>();
        var assemblies = AppDomain.CurrentDomain.GetAssemblies();
        var regex = new Regex(@"^(Ozeki|OzApp).*$");
        foreach (var assembly in assemblies)
        {
            var assemblyName = assembly.GetName().Name;
            if (regex.IsMatch(assemblyName!) && tryGetFileVersion(assembly, out var fileVersion))
                binFileVersionByName.TryAdd(assemblyName!, fileVersion!.ToString(3));
        }

        return binFileVersionByName;
    }

    /// <summary>
    /// The version is read from the file version resource at the assembly's location. Any failure,
    /// such as a missing location or an unparseable version, is logged as a warning and the method
    /// returns false.
    /// </summary>
    private bool tryGetFileVersion(Assembly assembly, out Version? fileVersion)
    {
        fileVersion = null;
        try
        {
            var fileVersionStr = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion;
            fileVersion = System.Version.Parse(fileVersionStr!);

            return true;
        }
        catch (Exception ex)
        {
            var assemblyName = assembly.GetName().Name;
            OzLogger.Log(LogSource, LogLevel.Warn, $"Could not determine file version of the loaded assembly: {assemblyName}. {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Writing is skipped when both maps have the same count and every name and version pair of the
    /// current set also appears in the recorded map. The file is replaced with only the currently
    /// loaded assemblies.
    /// </summary>
    private void writeFileVersions()
    {
        var binFileVersionByName = loadFileVersionsFromLoadedAssemblies();
        if (binFileVersionByName.Count == _fileVersionByName.Count && !binFileVersionByName.Except(_fileVersionByName).Any())
            return;

        var versionFilePath = Path.Combine(ZenbeNex.DataDir, FileNameFileVersionsJson);
        var versionsNJSON = OzSerialize.SerializeNJSON(binFileVersionByName);

        ZenbeNex.WriteFile(versionFilePath, versionsNJSON);

        OzLogger.Log(LogSource, LogLevel.Notice, $"File versions saved to file: {FileNameFileVersionsJson}");
    }

    /// <summary>
    /// The check is a case-insensitive prefix match against either of two roots: the configured
    /// common directory, or "Common" under the Ozeki directory.
    /// </summary>
    private bool isOzekiCommonDir(string path)
    {
        if (path.StartsWith(ZenbeNex.OzekiCommonDir, StringComparison.InvariantCultureIgnoreCase))
            return true;

        var tempPath = Path.Combine(ZenbeNex.OzekiDir(), "Common");
        if (path.StartsWith(tempPath, StringComparison.InvariantCultureIgnoreCase))
            return true;

        return false;
    }
}
