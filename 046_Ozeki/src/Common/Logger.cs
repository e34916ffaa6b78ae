/*
 * Keeps a process-wide table of attached log targets, each paired with its own LogConfig, and
 * sends each message written through WriteMessage to the targets whose config accepts it. Nothing
 * is delivered until Open has been called, and Close silences all targets again without detaching
 * them. LoggingNeeded maps an event code to one category by its ten-thousands band and compares
 * that category's level with the message level. Codes below 10 are SDK messages and pass any
 * enabled config. One lock guards the table for Attach, Detach and delivery.
 */
using Ozeki;
using System;
using System.Collections.Generic;

namespace Ozeki.Common
{
    /// <summary>
    /// Global Ozeki log conteriner
    /// </summary>
    public static class Logger
    {
        private static readonly object sync = new object();
        /// <summary>
        /// Keyed by target instance, so Dictionary.Add in Attach throws when the same ILogger is
        /// attached a second time; LoggerEx reads the values of this table directly.
        /// </summary>
        internal static readonly Dictionary<ILogger, LogConfig> Loggers = new Dictionary<ILogger, LogConfig>();

        /// <summary>
        /// Opens Ozeki logger
        /// </summary>
        public static void Open()
        {
            // Repeated Open calls return here, so Open writes the greeting only when moving from
            // closed to open.
            if (Opened)
            {
                return;
            }
            // Set before LogSDKInfo because WriteMessage drops everything while Opened is false.
            Opened = true;
            LogSDKInfo();
        }

        /// <summary>
        /// Closes Ozeki logger
        /// </summary>
        public static void Close()
        {
            // Leaves Loggers untouched; a later Open re-enables delivery to the same targets and
            // writes the greeting again.
            Opened = false;
        }

        /// <summary>
        /// True if logger has been opened before.
        /// </summary>
        public static bool Opened { get; private set; }

        /// <summary>
        /// A disabled config rejects everything. Otherwise the code's band picks the category: code
        /// 31500 lies in 30000 to 39999, so it passes only if SIPLogLevel &gt;= level. Codes below
        /// 10, negative ones included, always pass, while codes 10 to 9999 and 110000 or above
        /// never do.
        /// </summary>
        private static bool LoggingNeeded(LogLevel logLevel, string loggerName, string message, int eventCode, LogConfig config)
        {
            if (!config.Enabled)
            {
                return false;
            }
            if (eventCode < 20000 && eventCode >= 10000)
            {
                return config.NetworkLogLevel >= logLevel;
            }
            if (eventCode < 30000 && eventCode >= 20000)
            {
                return config.RTPLogLevel >= logLevel;
            }
            if (eventCode < 40000 && eventCode >= 30000)
            {
                return config.SIPLogLevel >= logLevel;
            }
            if (eventCode < 50000 && eventCode >= 40000)
            {
                return config.NATLogLevel >= logLevel;
            }
            if (eventCode < 60000 && eventCode >= 50000)
            {
                return config.MediaLogLevel >= logLevel;
            }
            if (eventCode < 70000 && eventCode >= 60000)
            {
                return config.MediaGatewayLogLevel >= logLevel;
            }
            if (eventCode < 80000 && eventCode >= 70000)
            {
                return config.CallLogLevel >= logLevel;
            }
            if (eventCode < 90000 && eventCode >= 80000)
            {
                return config.PBXLogLevel >= logLevel;
            }
            if (eventCode < 100000 && eventCode >= 90000)
            {
                return config.IPCameraLogLevel >= logLevel;
            }
            if (eventCode < 110000 && eventCode >= 100000)
            {
                return config.RTSPLogLevel >= logLevel;
            }
            // The greeting and hardware messages use codes 0, 1 and 2, so they land here and
            // ignore every category level.
            if (eventCode < 10)
            {
                // SDK Messages
                return true;
            }
            return false;
        }

        /// <summary>
        /// Attaches a new log target.
        /// </summary>
        /// <param name="logger">Attached logger.</param>
        public static void Attach(ILogger logger)
        {
            // Uses Debug for every category, with logging enabled.
            Attach(logger, LogLevel.Debug);
        }

        /// <summary>
        /// Attaches a new log target.
        /// </summary>
        /// <param name="logger">Attached logger.</param>
        /// <param name="logLevel">Log level</param>
        public static void Attach(ILogger logger, LogLevel logLevel)
        {
            Attach(logger, new LogConfig(logLevel));
        }

        /// <summary>
        /// Attaches a new log target.
        /// </summary>
        /// <param name="logger">Attached logger.</param>
        /// <param name="config">Log config</param>
        public static void Attach(ILogger logger, LogConfig config)
        {
            lock (sync)
            {
                // The target is added before LogSDKInfo so it receives the greeting; every target
                // already attached gets the greeting again too, and nothing is sent while Opened
                // is false. Monitor locks are re-entrant, so WriteMessage taking sync again on
                // this thread does not block.
                Loggers.Add(logger, config);
                LogSDKInfo();
            }
        }

        private static void LogSDKInfo()
        {
            // Codes 0 and 1 are below 10, so these two lines reach every enabled target regardless
            // of its category levels.
            string greetMessage = string.Format("Logger created. OzekiSDK v{0}", VersionHelper.GetSDKVersionString());
            WriteMessage(LogType.Message, LogLevel.Info, "OzekiSDK", 0, greetMessage);

            string sdkInfo = string.Format("OS: {0}, IsLinux:{1}", CommonOS.GetOsVersion(false), CommonOS.Os == OsType.Linux);
            WriteMessage(LogType.HardwareInfo, LogLevel.Info, "OzekiSDK", 1, sdkInfo);
        }

        /// <summary>
        /// Detaches an already attached logger.
        /// </summary>
        /// <param name="logger"></param>
        public static void Detach(ILogger logger)
        {
            lock (sync)
            {
                // Removing a target that was never attached does nothing; Dictionary.Remove just
                // returns false.
                Loggers.Remove(logger);
            }
        }

        private static void WriteMessage(LogType logType, LogLevel level, int eventCode, string message)
        {
            WriteMessage(logType, level, "OzekiSDK", eventCode, message);
        }

        /// <summary>
        /// Write a message to the log.
        /// </summary>
        /// <param name="logType">Log type.</param>
        /// <param name="level">Log level.</param>
        /// <param name="eventCode">Event's code.</param>
        /// <param name="message">Event's message.</param>
        internal static void WriteMessage(LogType logType, LogLevel level, string loggerName, int eventCode, string message)
        {
            // Messages written before Open or after Close are dropped, not buffered.
            if (!Opened)
            {
                return;
            }
            lock (sync)
            {
                // A separate LogEvent is built for each accepting target, and each Append runs
                // while sync is held, so a slow target delays other writers and Attach or Detach.
                foreach (var logger in Loggers)
                {
                    if (LoggingNeeded(level, loggerName, message, eventCode, logger.Value))
                    {
                        var logEvent = new LogEvent(logType, level, loggerName, eventCode, message);
                        logger.Key.Append(logEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Logs hardware information to the log. Result contains time and OS name and version.
        /// </summary>
        public static void HardwareInfo()
        {
            // Both lines use code 2, so like the greeting they bypass the category levels.
            WriteMessage(LogType.HardwareInfo, LogLevel.Debug, 2, CommonOS.GetOsVersion(false));
            WriteMessage(LogType.HardwareInfo, LogLevel.Info, 2, System.DateTime.Now.ToString());
        }
    }
}
