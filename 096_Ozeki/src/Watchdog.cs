/*
 * Registers and unregisters the process with a watchdog by creating or deleting a file named
 * Running in a per-service folder under WatchDog.Net10/Data, two levels above the application's
 * base directory. ScheduleMonitoring writes that file while holding a sibling .lock file, and
 * UnscheduleMonitoring deletes it. Both resolve the path through getWatchdogRegFile and only log
 * failures, never throwing to the caller.
 */
using System;
using System.IO;

namespace Ozeki;

public static class Watchdog
{
    public const string LogSource = "StartService";

    public static void ScheduleMonitoring(string? ServiceName)
    {
        // The path is logged before the empty check, so a failed lookup also appears in the log as
        // an empty path.
        var regFile = getWatchdogRegFile(ServiceName);
        OzLogger.Log(LogSource, LogLevel.Information, "Watchdog registration as: " + regFile);
        if (string.IsNullOrEmpty(regFile))
        {
            OzLogger.Log(LogSource, LogLevel.Error, "Watchdog registration failed. Empty registration file path.");
            return;
        }

        try
        {
            // An existing registration is left as it is, so repeated calls do not rewrite it.
            if (File.Exists(regFile))
            {
                return;
            }

            var dir = Path.GetDirectoryName(regFile);
            string error;
            // The .lock file is created first and deleted only after the registration file is
            // written; when writing the registration fails the method returns and the .lock file
            // remains.
            if (!ZenbeNex.Touch(regFile + ".lock", out error))
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Watchdog registration failed. Could not create lock file '" + regFile + "'. " + error);
                return;
            }

            // The registration file holds the starter executable path as its content.
            if (!ZenbeNex.Touch(regFile, ZenbeNex.StarterExecutablePath, out error))
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Watchdog registration failed. Could not create file '" + regFile + "'. " + error);
                return;
            }

            if (!ZenbeNex.UnTouch(regFile + ".lock", out error))
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Watchdog registration failed. Could not delete lock file '" + regFile + "'. " + error);
            }
        }
        catch (Exception e)
        {
            OzLogger.Log(LogSource, LogLevel.Error, "Watchdog registration failed. Could not create registration file '" + regFile + "'. " + e.Message);
        }
    }

    public static void UnscheduleMonitoring(string? ServiceName)
    {
        var regFile = getWatchdogRegFile(ServiceName);
        if (string.IsNullOrEmpty(regFile))
        {
            OzLogger.Log(LogSource, LogLevel.Error, "Watchdog unregistration failed. Empty registration file path.");
            return;
        }

        try
        {
            // A missing file counts as already unregistered.
            if (!File.Exists(regFile))
            {
                return;
            }

            File.Delete(regFile);
        }
        catch (Exception e)
        {
            OzLogger.Log(LogSource, LogLevel.Error, "Watchdog unregistration failed. Could not delete registration file '" + regFile + "'. " + e.Message);
        }
    }

    private static string? getWatchdogRegFile(string? ServiceName)
    {
        string svcName = null;
        // we read the custom service name from an external file if it exists
        // to enable multiple instances installed with the same binaries
        try
        {
            var binDir = AppDomain.CurrentDomain.BaseDirectory;
            var customServiceNameFile = Path.Combine(binDir, "servicename.txt");
            if (File.Exists(customServiceNameFile))
            {
                // The content is trimmed, and a blank file falls through to the name derived
                // below.
                svcName = File.ReadAllText(customServiceNameFile).Trim();
            }
        }
        catch (Exception e)
        {
            OzLogger.Log(LogSource, LogLevel.Error, "Error while determining reg file path (servicename)." + e.Message);
            return null;
        }

        try
        {
            if (string.IsNullOrEmpty(svcName))
            {
                // Example: a friendly name "Ozeki_Starter" becomes "Ozeki"; "Other_Starter"
                // becomes "Other", fails the prefix test and is replaced by "Ozeki" plus the
                // argument, which is just "Ozeki" for null.
                svcName = Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName).Replace("_Starter", "");
                if (!svcName.StartsWith("Ozeki"))
                {
                    svcName = "Ozeki" + ServiceName;
                }
            }

            // Example: with base directory C:\A\B\Bin\ the two ".." segments climb to C:\A, giving
            // C:\A\WatchDog.Net10\Data\Ozeki\Running after GetFullPath.
            var regFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "WatchDog.Net10", "Data", svcName, "Running");
            return Path.GetFullPath(regFile);
        }
        catch (Exception e)
        {
            OzLogger.Log(LogSource, LogLevel.Error, "Error while determining reg file path." + e.Message);
            return null;
        }
    }
}
