/*
 * Static file-system helpers for the starter: paths laid out relative to the starter assembly, the
 * data directories, small file create and delete helpers, line-based stream reading and writing,
 * and the main executable named in boot.ini. Most values are computed on first use and kept in
 * static fields, so later calls return the cached result; StarterAssemblyPath and DataSubFolder
 * also have setters that replace the cached value. Errors are mostly caught and turned into false,
 * empty results or log lines rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Ozeki;

public static partial class ZenbeNex
{
    /// <summary>
    /// Lines starting with this are skipped when boot.ini is scanned in MainExePath.
    /// </summary>
    public const string COMMENTED_LINE = "#";

    /// <summary>
    /// Leading occurrences of this character are stripped from the executable line read from
    /// boot.ini.
    /// </summary>
    public const char EXPLICIT_PATH = '!';

    private const string LogSource = "FileManager";

    public static string InstallDir()
    {
        return Path.Combine(OzekiDir(), "Install");
    }

    public static string UninstallDir()
    {
        return Path.Combine(OzekiDir(), "Uninstall");
    }

    public static string CommonDir()
    {
        return Path.Combine(OzekiDir(), "Common.Net10");
    }

    public static string OzekiDir()
    {
        // Two levels above the starter directory, left un-normalised, so the results keep the ".."
        // segments.
        return Path.Combine(StarterAssemblyDir, "..", "..");
    }


    public static bool CreateDirIfNE(string? dir)
    {
        string error;
        return CreateDirIfNE(dir, out error);
    }

    /// <summary>
    /// Returns true when the directory already exists or was created; on failure returns false with
    /// the exception message in error, which stays empty on success.
    /// </summary>
    public static bool CreateDirIfNE(string? dir, out string error)
    {
        error = "";
        try
        {
            if (Directory.Exists(dir))
            {
                return true;
            }

            Directory.CreateDirectory(dir);
            return true;
        }
        catch (Exception e)
        {
            error = e.Message;
            return false;
        }
    }


    public static void DeleteDirectoryIfEmpty(string dir, bool recursive)
    {
        try
        {
            // Files are checked first and subdirectories only when there are no files; any entry
            // stops the deletion.
            var isEmpty = !Directory.EnumerateFiles(dir).Any();
            if (isEmpty)
            {
                isEmpty = !Directory.EnumerateDirectories(dir).Any();
            }

            if (!isEmpty)
            {
                return;
            }

            OzLogger.Log(LogSource, LogLevel.Information, "Deleting directory " + dir);
            Directory.Delete(dir, false);
            if (!recursive)
            {
                return;
            }

            // With recursive set, the parent is tried next: for an empty a/b/c where b holds only
            // c and a holds only b, c, b and a are removed in turn, stopping at the first parent
            // that still has entries or at the first error, which is logged.
            DeleteDirectoryIfEmpty(Directory.GetParent(dir).FullName, recursive);
        }
        catch (Exception e)
        {
            OzLogger.Log(LogSource, LogLevel.Error, "Could not delete directory " + dir + " " + e.Message);
        }
    }

    public static List<string> ListSubDirs(string searchDir)
    {
        var retList = new List<string>();
        try
        {
            var dir = new DirectoryInfo(searchDir);
            // Only the directory names are collected, not full paths; a failure is logged and
            // gives an empty list.
            foreach (var searchSubDir in dir.GetDirectories())
            {
                retList.Add(searchSubDir.Name);
            }
        }
        catch (Exception e)
        {
            OzLogger.Log(LogSource, LogLevel.Error, "Cannot iterate through subdirectories of '" + searchDir + "'. " + e.Message);
        }

        return retList;
    }

    public static void writeLinesToStream(FileStream fs, List<string> lines)
    {
        // The stream is truncated and rewound so the new content replaces the old; lines are
        // joined without a trailing newline and written as UTF-8 without a byte order mark, and
        // the stream stays open for the caller.
        fs.SetLength(0);
        fs.Seek(0, SeekOrigin.Begin);

        var text = String.Join(Environment.NewLine, lines);
        var data = System.Text.Encoding.UTF8.GetBytes(text);
        fs.Write(data, 0, data.Length);
    }

    public static List<string> readTxtLines(Stream stream)
    {
        var txtLines = new List<string>();
        // The reader is not disposed, so the caller's stream stays open; reading continues until
        // ReadLine returns null at the end.
        var reader = new StreamReader(stream, Encoding.UTF8);
        while (true)
        {
            var line = reader.ReadLine();
            if (line == null)
            {
                break;
            }

            txtLines.Add(line);
        }

        return txtLines;
    }
    
    public static bool Touch(string? file, out string error)
    {
        return Touch(file, "Touched", out error);
    }

    public static bool Touch(string? file, string? content, out string error)
    {
        // The parent directory is created first, and its failure message is returned in error.
        if (!CreateDirIfNE(Path.GetDirectoryName(file), out error))
        {
            return false;
        }

        try
        {
            // CreateText overwrites any existing file, so the file ends up holding just the
            // content plus a newline.
            using var stream = File.CreateText(file);
            stream.WriteLine(content);
            return true;
        }
        catch (Exception e)
        {
            error = e.Message;
            return false;
        }
    }

    public static bool UnTouch(string? file, out string error)
    {
        error = "";
        // A missing file counts as success.
        if (!File.Exists(file))
        {
            return true;
        }

        try
        {
            File.Delete(file);
            return true;
        }
        catch (Exception e)
        {
            error = e.Message;
            return false;
        }
    }
    
    public static string ActualizeDirSeparator(string path)
    {
        // On Windows the path is returned unchanged; elsewhere backslashes become the platform
        // separator, so "Data\Sub" becomes "Data/Sub".
        if (Path.DirectorySeparatorChar == '\\')
        {
            return path;
        }

        if (string.IsNullOrEmpty(path))
        {
            return path;
        }

        return path.Replace('\\', Path.DirectorySeparatorChar);
    }

    private static string _dataDir;
    private static string _dataDirAppData;
    private static bool _dataDirCreated;

    public static string DataDir
    {
        get
        {
            // Both properties build the directories on first access, with the product name taken
            // from MainExeName; after a failed attempt _dataDir is empty, so the next access tries
            // again.
            if (string.IsNullOrEmpty(_dataDir))
            {
                CreateDefaultDataDir("");
            }

            return _dataDir;
        }
    }

    public static string DataDirAppData
    {
        get
        {
            // Keyed on _dataDir as well, since CreateDefaultDataDir sets both fields in the same
            // call.
            if (string.IsNullOrEmpty(_dataDir))
            {
                CreateDefaultDataDir("");
            }

            return _dataDirAppData;
        }
    }

    public static void CreateDefaultDataDir(string productName = "")
    {
        try
        {
            // Once the main data directory was created, later calls return at once and ignore
            // productName.
            if (_dataDirCreated)
            {
                return;
            }

            if (string.IsNullOrEmpty(productName))
            {
                productName = MainExeName();
            }

            string defaultDataDir;
            string productsDataDir = productName;
            string defaultBaseFolder = string.Empty;
            string defaultBaseFolderForAppData = string.Empty;
            // On Windows the data folder sits beside the starter and the per-user copy under
            // ApplicationData\Ozeki\<product>; on other platforms both are under
            // /var/lib/ozeki/Data.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                defaultBaseFolder = Path.Combine(StarterAssemblyDir, "Data");
                defaultBaseFolderForAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Ozeki", productsDataDir);
            }
            else
            {
                defaultDataDir = "/var/lib/ozeki/Data";
                defaultBaseFolder = Path.Combine(defaultDataDir);
                defaultBaseFolderForAppData = defaultBaseFolder;
            }

            // Example: on Linux with DataSubFolder "../Tenant1", GetFullPath turns
            // /var/lib/ozeki/Data/../Tenant1 into /var/lib/ozeki/Tenant1; an empty subfolder
            // leaves the base folder itself.
            _dataDir = Path.GetFullPath(Path.Combine(defaultBaseFolder, DataSubFolder));
            // Only the main directory's result is recorded; the result for the ApplicationData
            // directory is not checked.
            _dataDirCreated = CreateDirIfNE(_dataDir);
            _dataDirAppData = Path.GetFullPath(Path.Combine(defaultBaseFolderForAppData, DataSubFolder));
            CreateDirIfNE(_dataDirAppData);
        }
        catch (Exception e)
        {
            _dataDirCreated = false;
            _dataDir = string.Empty;
            OzLogger.Log("BootLoader", LogLevel.Error, "Cannot create default data dir." + e.Message);
        }
    }

    public static string DataSubFolder
    {
        // An empty string is cached like any other value, so datasubfolder.txt is read at most
        // once unless the setter replaces it.
        get { return _dataSubFolder ?? (_dataSubFolder = createDataSubFolder()); }
        set { _dataSubFolder = value; }
    }

    private static string createDataSubFolder()
    {
        try
        {
            var binDir = AppDomain.CurrentDomain.BaseDirectory;
            var customSubFolder = Path.Combine(binDir, "datasubfolder.txt");
            if (!File.Exists(customSubFolder))
            {
                return string.Empty;
            }

            var subFolder = File.ReadAllText(customSubFolder);
            subFolder = subFolder.Trim();
            if (string.IsNullOrEmpty(subFolder))
            {
                return string.Empty;
            }

            // On Windows the trimmed text is used as given and may be any relative or absolute
            // path.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return subFolder;
            }

            // Elsewhere only the last path segment is kept and placed beside Data:
            // "C:\Data\Tenant1\" becomes "C:/Data/Tenant1", then "Tenant1", then "../Tenant1".
            subFolder = ActualizeDirSeparator(subFolder).TrimEnd(Path.DirectorySeparatorChar);
            var name = Path.GetFileName(subFolder);

            return "../" + name;
        }
        catch
        {
            return string.Empty;
        }
    }

    private static string _dataSubFolder;

    private static string _starterAssemblyPath;

    public static string StarterAssemblyName
    {
        get { return Path.GetFileNameWithoutExtension(StarterAssemblyPath); }
    }

    public static string StarterExecutablePath
    {
        get
        {
            var filePath = StarterAssemblyPath;
            // The check is case-sensitive; for example /opt/oz/Starter.dll becomes
            // /opt/oz/Starter.exe in the same directory.
            if (!filePath.EndsWith(".exe"))
            {
                filePath = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath) + ".exe");
            }

            return filePath;
        }
    }


    public static string StarterAssemblyDir
    {
        get { return Path.GetDirectoryName(StarterAssemblyPath); }
    }

    public static string StarterAssemblyPath
    {
        get
        {
            if (_starterAssemblyPath == null)
            {
                // Defaults to the entry assembly's location, read once; the setter can replace it
                // at any time.
                _starterAssemblyPath = Assembly.GetEntryAssembly().Location;
            }

            return _starterAssemblyPath;
        }
        set { _starterAssemblyPath = value; }
    }

    private static string _mainExeName;
    private static string _mainExePath;

    public static string MainExeName()
    {
        if (_mainExeName != null)
        {
            return _mainExeName;
        }

        var exePath = MainExePath();
        if (string.IsNullOrEmpty(exePath))
        {
            // An empty name is cached so the lookup is not repeated.
            return _mainExeName = string.Empty;
        }

        _mainExeName = Path.GetFileNameWithoutExtension(exePath);

        return _mainExeName;
    }

    public static string MainExePath()
    {
        if (_mainExePath != null)
        {
            return _mainExePath;
        }

        string bootIni = Path.Combine(StarterAssemblyDir, "boot.ini");
        // A missing boot.ini is cached as an empty path.
        if (!File.Exists(bootIni))
        {
            return _mainExePath = string.Empty;
        }

        string exePath = string.Empty;
        try
        {
            // Takes the first line that ends with ".exe" and does not start with "#"; for the
            // lines "#Old.exe" and "!Server.exe" the result is "Server.exe".
            exePath = File.ReadAllLines(bootIni)
                .FirstOrDefault(x => x.EndsWith(".exe") && !x.StartsWith(COMMENTED_LINE));
            if (!string.IsNullOrEmpty(exePath))
            {
                exePath = exePath.TrimStart(EXPLICIT_PATH);
            }
        }
        catch
        {
            // ignore
        }

        // When no line matches, exePath is null and nothing is cached, so the next call reads
        // boot.ini again; a read error leaves it empty and that empty value is cached.
        _mainExePath = exePath;
        return _mainExePath;
    }
}
