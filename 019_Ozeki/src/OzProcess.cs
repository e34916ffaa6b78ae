using System;
using System.Diagnostics;

namespace Ozeki
{
    /// <summary>
    /// Runs a command of the operating system and gives back what it printed.
    /// </summary>
    public static class OzProcess
    {
        public static OzLogSource LogSource = OzLogSource.Create("Process");

        /// <summary>
        /// Runs the program with the arguments and waits at most timeoutMs for it to end; the
        /// standard output is returned, an empty string when it could not be run. With log set
        /// the command and its exit code are logged.
        /// </summary>
        public static string OzExecuteAndLog(string fileName, string arguments, int timeoutMs, bool log)
        {
            try
            {
                var info = new ProcessStartInfo(fileName, arguments)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };
                using (Process process = Process.Start(info))
                {
                    var output = process.StandardOutput.ReadToEndAsync();
                    if (!process.WaitForExit(timeoutMs))
                    {
                        process.Kill(true);
                        OzLogger.Log(LogSource, LogLevel.Warning, "Timed out: " + fileName + " " + arguments);
                    }
                    string result = output.Result;
                    if (log) OzLogger.Log(LogSource, LogLevel.Debug, fileName + " " + arguments + " exited with " + (process.HasExited ? process.ExitCode.ToString() : "timeout"));
                    return result;
                }
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Cannot run " + fileName + " " + arguments + ". " + ex.Message);
                return string.Empty;
            }
        }
    }
}
