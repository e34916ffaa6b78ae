using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Ozeki;

/// <summary>
/// Folders and files the installer (080) works with.
/// </summary>
public static partial class ZenbeNex
{
    /// <summary>
    /// Where the installer's own parts go: "Common.Installer" beside the common folder.
    /// </summary>
    public static string OzekiCommonInstallerDir
    {
        get { return Path.GetFullPath(Path.Combine(OzekiDir(), "Common.Installer")); }
    }

    public static string CommonDesktopDir
    {
        get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory); }
    }

    public static string CommonStartMenuDir
    {
        get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu); }
    }

    public static string GetParentDir(string dir)
    {
        return Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
    }

    /// <summary>
    /// Resolves the installer's path prefixes: %OZEKI% (the Ozeki folder), %OZEKI_COMMON% (its
    /// common folder) and %OZEKI_PROGRAMFILES% (the program files folder; the Ozeki folder where
    /// the platform has none).
    /// </summary>
    public static string EvaluatePath(string path)
    {
        if (path == null)
            return null;
        string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        if (string.IsNullOrEmpty(programFiles))
            programFiles = OzekiDir();
        return path.Replace("%OZEKI_COMMON%", CommonDir())
                   .Replace("%OZEKI_PROGRAMFILES%", programFiles)
                   .Replace("%OZEKI%", OzekiDir());
    }

    /// <summary>
    /// The lines of a text file open in the stream, read from its start; the stream stays open.
    /// </summary>
    public static List<string> ReadTxtLines(Stream stream)
    {
        var lines = new List<string>();
        stream.Seek(0, SeekOrigin.Begin);
        var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true);
        string line;
        while ((line = reader.ReadLine()) != null)
        {
            lines.Add(line);
        }
        return lines;
    }

    /// <summary>
    /// Replaces the stream's content with the lines; the stream stays open.
    /// </summary>
    public static void WriteLinesToStream(Stream stream, List<string> lines)
    {
        stream.Seek(0, SeekOrigin.Begin);
        stream.SetLength(0);
        using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, true))
        {
            foreach (var line in lines)
            {
                writer.WriteLine(line);
            }
        }
    }
}
