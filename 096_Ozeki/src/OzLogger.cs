/*
 * Writes timestamped log lines to the console and to a per-month file in a Logs folder beside the
 * starter assembly, unless an OnLogWrite subscriber takes over. Log filters each message, formats
 * it and serializes the writes under one lock. getCurrentLogFile picks the file for the current
 * month and clears last year's copy when the month rolls over. A failure while formatting, while
 * creating the log directory or while writing to the screen sets a flag that silences all later
 * logging.
 */
using System;
using System.IO;

namespace Ozeki;

public static partial class OzLogger
{
    public static void Log(string logSource, LogLevel level, string logMessage)
    {
        // With a subscriber attached, the message goes to the OzLogSource overload and skips the
        // filtering, screen and file output below.
        if (OnLogWrite != null)
        {
            Log(OzLogSource.Create(logSource), level, logMessage);
            return;
        }

        if (_loggingDisabled)
        {
            return;
        }

        if (!OzProgram.DebugMode && (level == LogLevel.Debug))
        {
            return;
        }

        if (_logLock == null)
        {
            _logLock = new object();
        }
        lock (_logLock)
        {
            // Checked again under the lock because another thread may have disabled logging while
            // this one waited.
            if (_loggingDisabled)
            {
                return;
            }

            try
            {
                var now = DateTime.Now;
                var log = now.ToString() + " " + getLogLevelAsString(level) + " " + logSource + ": " + logMessage;

                logToScreen(log);
                logTofile(log);
            }
            catch
            {
                // Errors reaching here come from formatting or the console, since logTofile
                // swallows its own; logging then stays off for the rest of the process.
                _loggingDisabled = true;
            }
        }
    }

    private static object? _logLock;
    private static bool _loggingDisabled;

    private static void logToScreen(string log)
    {
        if (OzProgram.Mode == OzRunMode.Console && OzProgram.ConsoleOpen)
            Console.WriteLine(log);
    }

    private static void logTofile(string log)
    {
        string? logPath = getCurrentLogFile();
        // getCurrentLogFile sets this flag when the Logs directory cannot be created.
        if (_loggingDisabled)
        {
            return;
        }

        try
        {
            using StreamWriter w = File.AppendText(logPath);
            w.WriteLine(log);
        }
        catch
        {
            // ignore
        }
    }

    private static bool delteNeeded;
    private static string? currentMonth;
    private static string currentPath;

    private static string? getCurrentLogFile()
    {
        var now = DateTime.Now;
        // Only the month number is used, so the twelve files Log_01.txt to Log_12.txt are reused
        // every year.
        var month = now.ToString("MM");
        if (currentMonth == month)
        {
            return currentPath;
        }

        var logDir = Path.Combine(ZenbeNex.StarterAssemblyDir, "Logs");
        currentPath = Path.Combine(logDir, "Log_" + month + ".txt");
        string error;
        if (!ZenbeNex.CreateDirIfNE(logDir, out error))
        {
            logToScreen(DateTime.Now.ToString() + " " + getLogLevelAsString(LogLevel.Error) + " Logger: Could not open log file. " + currentPath + ". " + error);
            _loggingDisabled = true;
            return null;
        }

        // Example: a process running from March into April switches to Log_04.txt and deletes the
        // one left from the previous April; on the first call of a process the existing file is
        // kept and appended to.
        if (!string.IsNullOrEmpty(currentMonth))
        {
            deleteLogFileIfExists();
        }

        currentMonth = month;
        return currentPath;
    }

    private static void deleteLogFileIfExists()
    {
        try
        {
            if (File.Exists(currentPath))
            {
                File.Delete(currentPath);
            }
        }
        catch
        {
            // ignore
        }
    }

    /// <summary>
    /// Every level is written as four letters so the columns line up; unknown levels print as
    /// errors.
    /// </summary>
    private static string getLogLevelAsString(LogLevel level)
    {
        switch (level)
        {
            case LogLevel.Debug:
                return "DEBU";
            case LogLevel.Information:
                return "INFO";
            case LogLevel.Warning:
                return "WARN";
            case LogLevel.Error:
                return "ERRO";
            default:
                return "ERRO";
        }
    }
}
