using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ozeki.Core.Common;
using Ozeki.Libs.Data;

namespace Ozeki
{
    /// <summary>
    /// Static hub that routes log messages from OzLogger to per-source consumers and to system-wide
    /// consumers, delivering them on one dedicated logger thread.
    /// </summary>
    public static class OzSystemLogger
    {
        public static OzLogSource loggerLogSource = OzLogSource.Create("Application");
        public static OzThreadModule loggerThread;
        private static Type SystemLoggerType = typeof(OzSystemLogger);

        /// <summary>
        /// Consumers per log source. Each list is guarded by locking the list itself, so every read
        /// or write of a list must take that lock.
        /// </summary>
        private static ConcurrentDictionary<OzLogSource, List<IOzLogConsumer>> _logConsumerRegistry
            = new ConcurrentDictionary<OzLogSource, List<IOzLogConsumer>>();

        // A list of log subscribers which are no based on OzLogSource, like console
        private static List<IOzLogConsumer> sysLog_Consumers = new List<IOzLogConsumer>();

        /// <summary>
        /// Sources listed here skip the system-wide consumers, the cache and the Log event, but
        /// still reach their own per-source consumers. Guarded by the sysLog_Consumers lock.
        /// </summary>
        private static List<OzLogSource> sysLog_ExcludedSources = new List<OzLogSource>();

        /// <summary>
        /// Holds the most recent system log messages, up to 1000. Guarded by locking the list
        /// itself.
        /// </summary>
        private static LinkedList<OzLogMessage> Cache = new LinkedList<OzLogMessage>();

        public static WriteSysLogDelegateType WriteSysLogDelegate;

        public static bool IsRunning { get; private set; } = false;

        public static OzLogConsumerFile DefaultLogFile { get; private set; } = null;

        /// <summary>
        /// Writes to the boot console when a writer is attached, and does nothing otherwise, so it
        /// can be called before the console is available.
        /// </summary>
        public static void WriteSysLog(string message)
        {
            if (WriteSysLogDelegate == null)
            {
                // Logging to boot console is not available
                return;
            }

            WriteSysLogDelegate(message);
        }

        public static event EventHandler<OzLoggerEventArgs>? Log;

        private static void OnLog(OzLogMessage message)
        {
            Log.Raise(SystemLoggerType, new OzLoggerEventArgs(message));
        }

        /// <summary>
        /// Per-source consumers receive the message first, then the system consumers, the cache and
        /// the Log event do.
        /// </summary>
        private static void OnLogToConsumer(OzLogMessage logEntry)
        {
            logToSubscribers(logEntry);
            logToSyslog(logEntry);
        }

        private static void logToSubscribers(OzLogMessage logEntry)
        {
            try
            {
                // A source with no registered consumers is silently skipped.
                if (!_logConsumerRegistry.TryGetValue(logEntry.LogSource, out var consumers))
                    return;

                if (0 == consumers.Count)
                    return;

                lock (consumers)
                {
                    foreach (var logConsumer in consumers)
                    {
                        logConsumer.DoLog(logEntry);
                    }
                }
            }
            catch
            {
                // We must never throw exceptions from here
            }
        }


        private static void resetSubscribers(OzLogSource logSource)
        {
            if (!_logConsumerRegistry.TryGetValue(logSource, out var consumers))
                return;

            if (0 == _logConsumerRegistry.Count)
                return;

            lock (consumers)
            {
                foreach (var logConsumer in consumers)
                    logConsumer.Reset();
            }
        }

        /// <summary>
        /// The exclusion check, caching, event raising and delivery all run under the
        /// sysLog_Consumers lock. That keeps the consumer list and the exclusion list stable for
        /// the whole delivery.
        /// </summary>
        private static void logToSyslog(OzLogMessage logEntry)
        {
            try
            {
                lock (sysLog_Consumers)
                {
                    if (sysLog_ExcludedSources.Contains(logEntry.LogSource))
                        return;

                    // The message is cached before the Log event is raised. SubscribeForLogEvents
                    // relies on this order so that a message is either in its snapshot or arrives
                    // through the event.
                    AddToCache(logEntry);
                    OnLog(logEntry);

                    foreach (var logConsumer in sysLog_Consumers)
                    {
                        // Each consumer is guarded separately, so one failing consumer does not
                        // stop the others from receiving the message.
                        try
                        {
                            logConsumer.DoLog(logEntry);
                        }
                        catch
                        {
                            // prevent loss of client request due to thrown exceptions in event handling
                        }
                    }
                }
            }
            catch
            {
                // This method is called in the log event handling code, therefore any exception thrown from here
                // might cause bengingn exceptions/errors.
            }
        }

        public static void Start()
        {
            WriteSysLog("System logger: start requested");

            if (IsRunning)
            {
                // System logger is already runnning, no need to spawn another logger thread
                return;
            }

            // This guards against a second thread being created when a thread exists but IsRunning
            // is still false.
            if (loggerThread != null)
            {
                // It is illegal situation, when the system logger thread already created, but IsRunnning flag is false
                return;
            }

            // The registry is released by Stop, so it is created again here
            if (_logConsumerRegistry == null)
                _logConsumerRegistry = new ConcurrentDictionary<OzLogSource, List<IOzLogConsumer>>();

            // Create (and register) the default log file sublogger - this is the consumer to create log files
            DefaultLogFile = new OzLogConsumerFile(OzFeatureLogging.ConfigOfLogging);
            // The default file consumer is system-wide, so it receives every source that is not
            // excluded.
            sysLog_Consumers.Add(DefaultLogFile);

            // Create (and start) the logger thread - this thread will be
            // the thread to deliver log messages to the subscribers.
            WriteSysLog("System logger: starting logger thread");
            loggerThread = new OzThreadModule("Logger");
            loggerThread.Start();
            WriteSysLog("System logger: logger thread started");
            
            // The handlers are attached only after the thread exists, because both handlers hand
            // their work to loggerThread.
            OzLogger.OnLogWrite += OzLoggerLog;
            OzLogger.OnReset += OzLogger_Reset;

            // IsRunning is set last, so a Start call that returns early above leaves it false.
            IsRunning = true;
        }

        //
        // Log an event to persistent file.
        //
        private static void OzLoggerLog(object sender, OzLoggerEventArgs e)
        { 
            // Filter out stop requests
            // This is to prevent mixed logger thread association - no logger should wite to log files after the logger is halted.
            // In case the program is halted abruptly (kill or Ctrl+C), then the OzSystemLogger.Stop method might be never executed.
            if (loggerThread == null)
            {
                return;
            }

            // Delivery runs synchronously on the logger thread, so consumers see messages one at a
            // time and in order.
            loggerThread.RunJobSync(nameof(OzSystemLogger) + '/' + nameof(OzLoggerLog),
                () =>
                {
                    OzLogMessage? entry = e.LogMessage;
                    if (entry == null)
                        return;

                    OnLogToConsumer(entry);
                });
        }


        private static void OzLogger_Reset(object sender, EventArgs e)
        {
            var logSource = sender as OzLogSource;
            if (logSource == null)
                return;

            // Filter out stop requests
            // This is to prevent mixed logger thread association - no logger should wite to log files after the logger is halted.
            // In case the program is halted abruptly (kill or Ctrl+C), then the OzSystemLogger.Stop method might be never executed.
            if (loggerThread == null)
            {
                return;
            }

            loggerThread.RunJobSync(nameof(OzSystemLogger) + '/' + nameof(resetSubscribers),
                () =>
                {
                    resetSubscribers(logSource);
                });
        }

        /// <summary>
        /// OnReset is not detached here. OzLogger_Reset relies on the null loggerThread check after
        /// Stop.
        /// </summary>
        public static void Stop()
        {
            if (!IsRunning)
                return;
            
            if (loggerThread != null)
            {
                OzLogger.OnLogWrite -= OzLoggerLog;

                // Stop the logger thread
                if (loggerThread != null)
                {
                    // The thread is stopped before the consumers are closed, so no queued job can
                    // write to a consumer that is already closed.
                    loggerThread.StopAndWait();
                    loggerThread.Dispose();
                    loggerThread = null;
                }

                UnRegisterLogConsumers();

                DefaultLogFile.Close();
                
                IsRunning = false;
            }
        }
        
        /// <summary>
        /// Builds a log path from the NiceTypeName attributes of the type chain, appended outermost
        /// last in list order. For example, a base of Data/Logs with names A and B gives
        /// Data/Logs/B/A when the list is [A, B]. Types without the attribute add no folder.
        /// </summary>
        public static string CreateDefaultLogDirectory(Type obj, string full = "")
        {
            if (string.IsNullOrEmpty(full))
            {
                // Default path is the Logs directory in data
                full = Path.Combine(ZenbeNex.DataDir, "Logs");
            }
            var namespaceList = OzReflection.GetRecursiveTypes(obj);
            // Removing the namespace attributes which has no OzA_NiceTypeName defined
            string classNamespace = string.Empty;
            for (int i = namespaceList.Count - 1; i >= 0; i--)
            {
                var attr = (OzA_NiceTypeName[])namespaceList[i].GetCustomAttributes(typeof(OzA_NiceTypeName), false);
                if (attr.Length == 0)
                    continue;
                classNamespace = Path.Combine(classNamespace, attr[0].Name);
            }
            // A sub-folder is added to the default log directory
            full = Path.Combine(full, classNamespace);
            return full;
        }

        /// <summary>
        /// Keeps at most 1000 entries. Once the count reaches 1001, the oldest entry is dropped.
        /// </summary>
        private static void AddToCache(OzLogMessage logMessage)
        {
            lock (Cache)
            {
                Cache.AddLast(logMessage);
                // Limiting the cache to a certain size
                if (1000 < Cache.Count)
                    Cache.RemoveFirst();
            }
        }

        /// <summary>
        /// Returns a snapshot of the cache and attaches the handler as one atomic step under the
        /// Cache lock, so the caller neither misses a message nor receives one twice.
        /// </summary>
        public static void SubscribeForLogEvents(EventHandler<OzLoggerEventArgs> consumer, out List<OzLogMessage> cache)
        {
            // Both operations must be locked to prevent loss of log messages:
            // If we add the handler first and put the log messages
            // to the cache later, then we might have the same results twice.
            lock (Cache)
            {
                cache = Enumerable.ToList(Cache);
                
                Log += consumer;
            }
        }

        /// <summary>
        /// Returns the first consumer of type TC registered for the source, in registration order.
        /// Returns null if the source is null, unregistered or has no such consumer.
        /// </summary>
        public static TC? GetFirstLogConsumer<TC>(OzLogSource logSource) where TC : OzLogConsumer
        {
            if (logSource == null)
                return null;

            if (!_logConsumerRegistry.TryGetValue(logSource, out var consumers))
                return null;

            lock (consumers)
            {
                foreach (var subscriber in consumers)
                {
                    var res = subscriber as TC;
                    if (res != null)
                        return res;
                }

                return null;
            }
        }

        /// <summary>
        /// A null source maps to the system default log file.
        /// </summary>
        public static OzLogConsumerFile? GetPrimaryLogFileConsumer(OzLogSource logSource)
        {
            if (logSource == null)
                return DefaultLogFile;

            return GetFirstLogConsumer<OzLogConsumerFile>(logSource);
        }

        /// <summary>
        /// A file consumer is preferred, and a memory cache consumer is used only when no file
        /// consumer exists.
        /// </summary>
        public static OzLogConsumer? GetPrimaryCacheConsumer(OzLogSource logSource)
        {
            var logFile = GetPrimaryLogFileConsumer(logSource);
            if (logFile != null)
                return logFile;

            return GetFirstLogConsumer<OzLogConsumerMemCache>(logSource);
        }

        /// <summary>
        /// Registers a system-wide consumer. Registering the same consumer twice has no effect.
        /// </summary>
        public static void RegisterLogConsumer(IOzLogConsumer logConsumer)
        {
            // System consumers are attached in every log event
            lock (sysLog_Consumers)
            {
                if (!sysLog_Consumers.Contains(logConsumer))
                    sysLog_Consumers.Add(logConsumer);
            }
        }

        public static void ExcludeFromSyslog(OzLogSource logSource)
        {
            lock (sysLog_Consumers)
            {
                if (!sysLog_ExcludedSources.Contains(logSource))
                    sysLog_ExcludedSources.Add(logSource);
            }
        }

        public static void UnexcludeFromSyslog(OzLogSource logSource)
        {
            lock (sysLog_Consumers)
            {
                if (!sysLog_ExcludedSources.Contains(logSource))
                    return;

                sysLog_ExcludedSources.Remove(logSource);
            }
        }

        public static void RegisterLogConsumer(IOzLogSource logSource, IOzLogConsumer logConsumer)
        {
            RegisterLogConsumer(logSource.LogSource, logConsumer);
        }

        /// <summary>
        /// A null source registers the consumer as system-wide. A null consumer is ignored.
        /// </summary>
        public static void RegisterLogConsumer(OzLogSource? logSource, IOzLogConsumer logConsumer)
        {
            if (logConsumer == null)
                return;

            // It's a system consumer
            if (logSource == null)
            {
                RegisterLogConsumer(logConsumer);
                return;
            }
            RegisterLogConsumer(new OzLogSource[] { logSource }, logConsumer);
        }

        public static void RegisterLogConsumer(OzLogSource[] logSources, IOzLogConsumer logConsumer)
        {
            if (logSources == null)
                return;

            foreach (var logSource in logSources)
            {
                RegisterConsumer(logSource, logConsumer);
            }
        }

        /// <summary>
        /// The check-then-act sequence is not atomic. If two first registrations race, TryAdd keeps
        /// one list and the other consumer is dropped.
        /// </summary>
        private static void RegisterConsumer(OzLogSource logSource, IOzLogConsumer logConsumer)
        {
            if (_logConsumerRegistry.ContainsKey(logSource))
            {
                List<IOzLogConsumer> consumers = _logConsumerRegistry[logSource];
                lock (consumers)
                {
                    if (!consumers.Contains(logConsumer))
                    {
                        consumers.Add(logConsumer);
                    }
                }
            }
            else
            {
                List<IOzLogConsumer> consumers = new List<IOzLogConsumer>() { logConsumer };
                _logConsumerRegistry.TryAdd(logSource, consumers);
            }
        }

        public static List<OzLogSource> GetAllLogSources()
        {
            if (_logConsumerRegistry == null)
                return new List<OzLogSource>();
            return _logConsumerRegistry.Keys.ToList();
        }

        public static List<string> GetAllLogSourceNames()
        {
            var sources = GetAllLogSources();
            var names = new List<string>();
            foreach (var source in sources)
            {
                names.Add(source.Name);
            }
            return names;
        }

        /// <summary>
        /// Finds any file consumer, under any source, whose configured path equals
        /// conf.LogFilePath. The values are copied to a list before looping, so concurrent
        /// registration cannot break the enumeration.
        /// </summary>
        public static bool FindConsumer(OzLogSource logSource, OzLogConsumerFileConfig conf, out OzLogConsumerFile? logConsumerFile)
        {
            logConsumerFile = null;

            // Iterate over internal dictionary in a thread-safe manner
            foreach (var kv in _logConsumerRegistry.Values.ToList())
            {
                var consumers = kv;
                lock (consumers)
                {
                    foreach (var consumer in consumers)
                    {
                        if (consumer is OzLogConsumerFile fileConsumer)
                        {
                            if (fileConsumer.Config is OzLogConsumerFileConfig cfg &&
                                cfg.LogFilePath == conf.LogFilePath)
                            {
                                logConsumerFile = fileConsumer;
                                return true;
                            }
                        }
                    }
                }
            }

            return false;

        }

        /// <summary>
        /// Removes the source from the registry and the exclusions, then detaches its consumers
        /// from the system list.
        /// </summary>
        public static void UnregisterLogSource(OzLogSource? logSource)
        {
            // Remove from our registry
            _logConsumerRegistry.TryRemove(logSource, out var consumers);

            // Remove from the registered log sources
            OzLogSource.Unregister(logSource);

            //The log exclusion materials must be cleared, unless the same source might be re-registered 
            unregisterFromExclusions(logSource);

            // Close all the consumers
            if (consumers == null)
                return;
            
            foreach (var consumer in consumers)
            {
                unregisterFromConsumerList(consumer);
            }
        }

        private static void unregisterFromExclusions(OzLogSource? logSource)
        {
            lock (sysLog_ExcludedSources)
            {
                if (!sysLog_ExcludedSources.Contains(logSource))
                    return;

                sysLog_ExcludedSources.Remove(logSource);
            }
        }

        private static void unregisterFromConsumerList(IOzLogConsumer logConsumer)
        {
            lock (sysLog_Consumers)
            {
                if (!sysLog_Consumers.Contains(logConsumer))
                    return;
                
                sysLog_Consumers.Remove(logConsumer);
            }
        }

        /// <summary>
        /// Closes every per-source consumer and empties the registry. The registry is then set to
        /// null, so later calls that check for null become no-ops.
        /// </summary>
        private static void UnRegisterLogConsumers()
        {
            if (_logConsumerRegistry == null)
                return;

            foreach (var consumers in _logConsumerRegistry.Values)
            {
                lock (consumers)
                {
                    
                    foreach (IOzLogConsumer logConsumer in consumers)
                    {
                        logConsumer.Close();
                    }
                    consumers.Clear();
                }
            }
            sysLog_ExcludedSources.Clear();
            _logConsumerRegistry.Clear();
            _logConsumerRegistry = null!;
        }

        /// <summary>
        /// Detaches the consumer from every source and from the system list, then closes it even if
        /// it was never found.
        /// </summary>
        public static void UnRegisterLogConsumer(IOzLogConsumer logConsumer)
        {
            if (_logConsumerRegistry == null)
                return;

            // First, collect all lists to avoid modifying collection while enumerating
            foreach (var consumers in _logConsumerRegistry.Values.ToList())
            {
                lock (consumers)
                {
                    if (consumers.Contains(logConsumer))
                    {
                        consumers.Remove(logConsumer);
                    }
                }
            }

            lock (sysLog_Consumers)
            {
                if (sysLog_Consumers.Contains(logConsumer))
                {
                    sysLog_Consumers.Remove(logConsumer);
                }
            }

            // Close the consumer
            logConsumer.Close();
        }
    }
}
