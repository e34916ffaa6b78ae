/*
 * Loads a local file's lines into memory once, lets callers search and edit that list using plain
 * substring or regex matches, and writes it back through Save. The constructor reads every line
 * and closes the file. All queries and edits then work only on the in-memory list, and each one
 * returns false, an empty result or does nothing when that list is null, which happens when no
 * file was given or after Dispose. Changes reach the disk only when Save is called, and by default
 * Save first copies the file to a ".bak" beside it. RefreshContent reloads the file and throws
 * away unsaved edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;

using Ozeki.Common;

namespace Ozeki;

public class OzFileEditor : IDisposable
{
    /// <summary>
    /// This is null when no file was given or after Dispose, and every member checks for that
    /// before use.
    /// </summary>
    private List<string>? _lines;

    public OzFileLocal File { get; private set; }

    public OzFileEditor(OzFileLocal fileLocal)
    {
        File = fileLocal;
        Init();
    }

    private void Init()
    {
        if (File == null)
        {
            // With no file, Dispose leaves _lines null, so every later call becomes a no-op or
            // returns an empty or false result.
            Dispose();
            return;
        }

        _lines = File.ReadLines();
        // The file is closed right after reading so that Save can later reopen it for truncation
        // without a handle still being held.
        File.Close();
    }

    public void RefreshContent()
    {
        Init();
    }

    /// <summary>
    /// Uses ordinal, case-sensitive substring matching, so an empty pattern matches any line and
    /// returns true whenever the file has at least one line.
    /// </summary>
    public bool LineExists(string pattern)
    {
        if (_lines == null)
        {
            return false;
        }

        foreach (string line in _lines)
        {
            if (line.Contains(pattern))
            {
                return true;
            }
        }

        return false;
    }

    public bool LineExists(Regex regex)
    {
        if (_lines == null) { return false; }
        return _lines.Any(regex.IsMatch);
    }

    /// <summary>
    /// The pattern is a regex applied to every line, and only the matched text is replaced, not the
    /// whole line. For example, pattern "a+" with replacement "b" turns "caat" into "cbt".
    /// </summary>
    public void ReplaceLine(string pattern, string replacement)
    {
        if (_lines == null) { return; }

        for (int i = 0; i < _lines.Count; ++i)
        {
            _lines[i] = Regex.Replace(_lines[i], pattern, replacement);
        }
    }

    /// <summary>
    /// Directly replaces a line which contains the pattern with the replacement string.
    /// This is different from the other 'ReplaceLine' because it is not a regular expression.
    /// </summary>
    public void ReplaceLineWithString(string pattern, string replacement)
    {
        if (_lines == null) { return; }
        ReplaceLineWithStringInRange(pattern, replacement, 0, _lines.Count);
    }

    /// <summary>
    /// Directly replaces a line which contains the pattern with the replacement string.
    /// This is different from the other 'ReplaceLine' because it is not a regular expression.
    /// </summary>
    public void ReplaceLineWithStringInRange(string pattern, string replacement, int startIndex, int endIndex)
    {
        if (_lines == null) { return; }
        // endIndex is exclusive, and indexes outside the list throw ArgumentOutOfRangeException.
        // Only the first matching line in the range is changed.
        for (int i = startIndex; i < endIndex; ++i)
        {
            if (_lines[i].Contains(pattern))
            {
                // Because the line itself is used as the search text, the whole line is swapped
                // for the replacement, not just the pattern.
                _lines[i] = _lines[i].Replace(_lines[i], replacement);
                return;
            }
        }
    }

    public void RemoveLine(string pattern)
    {
        if (_lines == null) { return; }

        // Indexes are collected first and removed from the last one back to the first. For
        // example, with matches at 1 and 3, index 3 goes first, so index 1 still points at the
        // right line.
        var linestoremove = new List<int>();
        for (int i = 0; i < _lines.Count; ++i)
        {
            if (_lines[i].Contains(pattern))
            {
                linestoremove.Add(i);
            }
        }

        linestoremove.Reverse();
        foreach (int i in linestoremove)
        {
            _lines.RemoveAt(i);
        }
    }

    /// <summary>
    /// Erases every regex match inside each line, but the lines themselves stay in the list,
    /// possibly as empty strings.
    /// </summary>
    public void RemoveLine(Regex pattern)
    {
        if (_lines == null)
        {
            return;
        }

        for (int i = 0; i < _lines.Count; ++i)
        {
            _lines[i] = pattern.Replace(_lines[i], string.Empty);
        }
    }

    /// <summary>
    /// Inserts one copy of the line above each matching line. With matches at 2 and 5, the insert
    /// at 5 happens first, and both matches end up with the new line directly above them.
    /// </summary>
    public void InsertLineBefore(string pattern, string line)
    {
        if (_lines == null)
        {
            return;
        }

        var linesToInsert = new List<int>();
        for (int i = 0; i < _lines.Count; ++i)
        {
            if (_lines[i].Contains(pattern))
            {
                linesToInsert.Add(i);
            }
        }

        linesToInsert.Reverse();
        foreach (int i in linesToInsert)
        {
            // The line goes directly above the match. Matches are handled from the last one up,
            // so insertions do not shift the saved indexes still to be used.
            int itemp = i;
            if (itemp < 0)
            {
                itemp = 0;
            }
            _lines.Insert(itemp, line);
        }
    }

    /// <summary>
    /// Same as the string overload, except that a line matches when the regex matches anywhere in
    /// it.
    /// </summary>
    public void InsertLineBefore(Regex pattern, string line)
    {
        if (_lines == null)
        {
            return;
        }

        var linesToInsert = new List<int>();
        for (int i = 0; i < _lines.Count; ++i)
        {
            if (pattern.IsMatch(_lines[i]))
            {
                linesToInsert.Add(i);
            }
        }

        linesToInsert.Reverse();
        foreach (int i in linesToInsert)
        {
            int itemp = i;
            if (itemp < 0)
            {
                itemp = 0;
            }
            _lines.Insert(itemp, line);
        }
    }

    /// <summary>
    /// Inserts one copy of the line after each matching line. For the last line, i + 1 equals
    /// Count, which List.Insert accepts, so the line is appended.
    /// </summary>
    public void InsertLineAfter(string pattern, string line)
    {
        if (_lines == null)
        {
            return;
        }

        var linesToInsert = new List<int>();
        for (int i = 0; i < _lines.Count; ++i)
        {
            if (_lines[i].Contains(pattern))
            {
                linesToInsert.Add(i);
            }
        }

        linesToInsert.Reverse();
        foreach (int i in linesToInsert)
        {
            // Matches are handled from the last one up, so insertions do not shift the saved
            // indexes still to be used.
            int itemp = i + 1;
            if (itemp < 0)
            {
                itemp = 0;
            }
            _lines.Insert(itemp, line);
        }
    }

    /// <summary>
    /// Determines whether a line containing the second text directly follows a line containing the first text.
    /// </summary>
    public bool LineAfterLine(string firstLine, string secondLine)
    {
        if (_lines == null) { return false; }

        // i tracks the foreach position so the next line can be read by index. The i + 1 < Count
        // check stops the last line from reading past the end.
        int i = 0;
        foreach (string line in _lines)
        {
            if (line.Contains(firstLine) && i + 1 < _lines.Count && _lines[i + 1].Contains(secondLine))
            {
                return true;
            }

            ++i;
        }

        return false;
    }

    /// <summary>
    /// Unlike InsertLineAfter, this touches only the first matching line and then stops.
    /// </summary>
    public void InsertLineAfterFirst(string pattern, string line)
    {
        if (_lines == null) { return; }

        for (int i = 0; i < _lines.Count; ++i)
        {
            if (_lines[i].Contains(pattern))
            {
                _lines.Insert(i + 1, line);
                return;
            }
        }
    }

    public void InsertLineAfter(Regex pattern, string line)
    {
        if (_lines == null) { return; }

        var linesToInsert = new List<int>();
        for (int i = 0; i < _lines.Count; ++i)
        {
            if (pattern.IsMatch(_lines[i]))
            {
                linesToInsert.Add(i);
            }
        }

        linesToInsert.Reverse();
        foreach (int i in linesToInsert)
        {
            int itemp = i + 1;
            if (itemp < 0)
            {
                itemp = 0;
            }
            _lines.Insert(itemp, line);
        }
    }

    /// <summary>
    /// Returns an empty string when nothing matches, which callers cannot tell apart from a
    /// matching line that happens to be empty.
    /// </summary>
    public string GetFirstLine(string pattern)
    {
        string line = string.Empty;
        if (_lines == null) { return line; }

        foreach (string part in _lines)
        {
            if (part.Contains(pattern))
            {
                return part;
            }
        }

        return line;
    }

    public List<string> GetLines(string pattern)
    {
        var lines = new List<string>();
        if (_lines == null) { return lines; }

        foreach (string line in _lines)
        {
            if (line.Contains(pattern))
            {
                lines.Add(line);
            }
        }

        return lines;
    }

    /// <summary>
    /// Returns the internal list itself, not a copy, so edits made to the result change what Save
    /// writes.
    /// </summary>
    public List<string> GetAllLines()
    {
        if (_lines == null)
        {
            return new List<string>();
        }

        return _lines;
    }

    public List<string> GetLines(Regex pattern)
    {
        var lines = new List<string>();
        if (_lines == null) { return lines; }

        foreach (string line in _lines)
        {
            if (pattern.IsMatch(line))
            {
                lines.Add(line);
            }
        }

        return lines;
    }

    public List<string> GetRange(string startPattern, string endPattern)
    {
        if (_lines == null)
        {
            return new List<string>();
        }

        if (string.IsNullOrEmpty(startPattern) || string.IsNullOrEmpty(endPattern))
        {
            return new List<string>();
        }

        List<int> index = GetRangeIndex(startPattern, endPattern);

        if (index.Count > 0)
        {
            // index holds exactly two items, start then end, whenever it is not empty.
            return _lines.GetRange(index[0], index[1] - index[0]);
        }

        return new List<string>();
    }

    public List<int> GetRangeIndex(string startPattern, string endPattern)
    {
        if (_lines == null)
        {
            return new List<int>();
        }

        if (string.IsNullOrEmpty(startPattern) || string.IsNullOrEmpty(endPattern))
        {
            return new List<int>();
        }

        return GetRangeIndexInRange(startPattern, endPattern, 0, _lines.Count);
    }

    /// <summary>
    /// Each start-pattern match moves startPoint forward, and the first end-pattern line after any
    /// start stops the scan. So for "begin", "begin", "end" the result is [1, 2]. A single line
    /// containing both patterns gives start equal to end, which GetRange turns into an empty list.
    /// </summary>
    public List<int> GetRangeIndexInRange(string startPattern, string endPattern, int startIndex, int endIndex)
    {
        var index = new List<int>();
        if (_lines == null)
        {
            return index;
        }

        if (startIndex < 0 && startIndex >= _lines.Count - 1 || endIndex < 1 && endIndex >= _lines.Count)
        {
            return index;
        }

        int startPoint = -1;
        int endPoint = -1;

        for (int i = startIndex; i < endIndex; ++i)
        {
            if (_lines[i].Contains(startPattern))
            {
                startPoint = i;
            }
            if (_lines[i].Contains(endPattern) && startPoint != -1)
            {
                endPoint = i;
                break;
            }
        }

        if (startPoint == -1 || endPoint == -1)
        {
            return index;
        }

        index.Add(startPoint);
        index.Add(endPoint);

        return index;
    }

    public bool LineExistsInRange(string linePattern, int startIndex, int endIndex)
    {
        if (_lines == null)
        {
            return false;
        }

        if (startIndex < 0 && startIndex >= _lines.Count - 1 || endIndex < 1 && endIndex >= _lines.Count)
        {
            return false;
        }

        // Takes the lines from startIndex up to endIndex, exclusive. List.GetRange throws when the
        // range falls outside the list.
        var range = _lines.GetRange(startIndex, endIndex - startIndex);

        foreach (string line in range)
        {
            if (line.Contains(linePattern))
            {
                return true;
            }
        }

        return false;
    }

    public bool LineExistsInRange(string linePattern, string startPattern, string endPattern)
    {
        if (_lines == null)
        {
            return false;
        }

        if (string.IsNullOrEmpty(startPattern) || string.IsNullOrEmpty(endPattern))
        {
            return false;
        }

        // Built on GetRange, so the end line itself is never searched.
        var range = GetRange(startPattern, endPattern);

        foreach (string line in range)
        {
            if (line.Contains(linePattern))
            {
                return true;
            }
        }

        return false;
    }

    public void Append(string line)
    {
        if (_lines == null)
        {
            return;
        }

        _lines.Add(line);
    }

    public bool Save(bool createBackUp = true)
    {
        try
        {
            // The backup is taken before anything else. Backup logs its own errors and does not
            // stop the save.
            if (createBackUp)
            {
                Backup(File);
            }

            if (_lines == null) { return false; }

            var fiold = new FileInfo(File.FullFilePath);

            File.Close();
            // Truncate empties the existing file before rewriting it, and it throws if the file is
            // missing; that error is logged below and Save returns false.
            using (TextWriter tw = new StreamWriter(fiold.Open(FileMode.Truncate, FileAccess.ReadWrite, FileShare.ReadWrite)))
            {
                foreach (string line in _lines)
                {
                    // Every line, including the last, is followed by Environment.NewLine, so the
                    // saved file always ends with a newline.
                    tw.Write(line + Environment.NewLine);
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            OzLogger.Log(ZenbeNex.LogSourceFileManager, LogLevel.Error, "Error during file saving. Error: " + ex.Message);
        }

        return false;
    }

    /// <summary>
    /// The copy goes into the same directory with the extension added to the full name, so
    /// "config.txt" becomes "config.txt.bak". Overwrite is enabled, so an earlier backup is
    /// replaced.
    /// </summary>
    public void Backup(OzFileLocal file, string extension = ".bak")
    {
        try
        {
            if (file.FileInfo.Directory == null) { return; }
            var dirName = file.FileInfo.Directory.FullName;
            var name = file.FileInfo.Name + extension;

            var destination = Path.Combine(dirName, name);

            System.IO.File.Copy(file.FileInfo.FullName, destination, true);
        }
        catch (Exception ex)
        {
            OzLogger.Log(ZenbeNex.LogSourceFileManager, LogLevel.Error, "Cannot create backup file '" + file.FullFilePath + "' as '" + extension + "'. " + ex.Message);
        }
    }

    /// <summary>
    /// Both fields are set to null after cleanup, so calling Dispose again does nothing.
    /// </summary>
    public void Dispose()
    {
       if (File != null)
        {
            File.Dispose();
            File = null;
        }

        if (_lines != null)
        {
            _lines.Clear();
            _lines = null;
        }
    }
}
