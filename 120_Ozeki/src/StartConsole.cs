/*
 * Runs the program in a console. It can print directories and route system log lines to the
 * console, then starts the boot loader and blocks until the loader reports a stop or a halt. Log
 * events are echoed with a prompt only while console logging is on, and the log handler is removed
 * once the wait ends.
 */
using System;
using System.Threading;

namespace Ozeki
{
    public static class StartConsole
    {
        /// <summary>
        /// Never reset, so once it is set, any later wait returns at once.
        /// </summary>
        private static ManualResetEvent _bootloaderStopped = new ManualResetEvent(false);

        public static bool LogToConsole => ProgramInit.Instance.LogToConsole;

        public static void OpenConsole(string[] args)
        {
            // A first argument of "/help" returns before anything is started.
            if (args.Length != 0 && args[0] == "/help")
            {
                return;
            }

            Console.WriteLine("Opening console.");
            handleParamDebug(args);

            // Subscribed before boot starts, so messages logged during startup are shown too.
            OzSystemLogger.Log += LoggerLog;

            BootLoader.StartExecution();

            waitForBootloaderStop();

            OzSystemLogger.Log -= LoggerLog;

            if (false == CyneTraWindows.IsRunningOnMono())
            {
                Console.Write("This is not Mono. Sending Enter to close the console window");
            }


        }

        private static void handleParamDebug(string[] args)
        {
            if (args.Contains("debug") || args.Contains("/debug"))
            {
                printDirectories();
                // With the debug switch, system log writes go straight to the console.
                OzSystemLogger.WriteSysLogDelegate = WriteConsoleLog;
            }
        }

        private static void printDirectories()
        {
            Console.WriteLine("Ozeki 10 start requested.");
            Console.WriteLine("Config dir: " + ZenbeNex.ConfigDir);
            Console.WriteLine("Data dir: " + ZenbeNex.DataDir);
            Console.WriteLine("Log dir:  " + OzFeatureLogging.ConfigOfLogging.LogDirectory);
        }

        private static void WriteConsoleLog(string message)
        {
            Console.WriteLine(message);
        }

        /// <summary>
        /// Reprints the "&gt; " prompt after each echoed message.
        /// </summary>
        private static void LoggerLog(object sender, OzLoggerEventArgs e)
        {
            if (LogToConsole)
            {
                Console.WriteLine(e.LogMessage);
                WritePrompt();
            }
        }

        public static void WritePrompt()
        {
            Console.Write("> ");
        }

        /// <summary>
        /// Handlers are attached before the state check, so a stop that happens in between still
        /// sets the event; if the loader is already stopped, the wait is skipped.
        /// </summary>
        private static void waitForBootloaderStop()
        {
            wireUpBootloaderStopEvents();

            if (BootLoader.BootState == BootLoader.BootLoaderState.Stopped)
            {
                wireDownBootloaderStopEvents();
                return;
            }

            _bootloaderStopped.WaitOne();
            wireDownBootloaderStopEvents();
        }

        private static void wireUpBootloaderStopEvents()
        {
            BootLoader.OnStopCompleted += BootLoader_OnStopCompleted;
            BootLoader.OnExecutionHalted += BootLoader_OnExecutionHalted;
        }

        private static void wireDownBootloaderStopEvents()
        {
            BootLoader.OnStopCompleted -= BootLoader_OnStopCompleted;
            BootLoader.OnExecutionHalted -= BootLoader_OnExecutionHalted;
        }

        private static void BootLoader_OnStopCompleted(object sender, EventArgs e)
        {
            _bootloaderStopped.Set();
        }

        /// <summary>
        /// A halt releases the wait the same way a completed stop does.
        /// </summary>
        private static void BootLoader_OnExecutionHalted(object sender, EventArgs e)
        {
            _bootloaderStopped.Set();
        }
    }
}
