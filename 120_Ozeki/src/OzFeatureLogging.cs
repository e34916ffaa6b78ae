/*
 * Provides the logging feature as a lazily created singleton that depends on the background
 * feature and starts the system logger when it is initialized. The logging configuration is read
 * from the config manager on first access and then cached in a static field. Two static helpers
 * append a global exception or error message to GlobalExceptions.txt in the Logs folder of the
 * data directory. They are serialized through the shared lock and swallow any failure while
 * writing.
 */
using System;
using System.IO;
using System.Text;

namespace Ozeki
{
    [OzA_NiceTypeName("Logging")]
    public class OzFeatureLogging : OzFeature
    {
        #region public static

        /// <summary>
        /// The same lock guards singleton creation and both exception-file appends, so a log write
        /// and the first Instance access wait on each other.
        /// </summary>
        private static readonly object _sync = new object();

        #endregion


        private static OzSysLogConfig? _configOfLogging = null;
        public static OzSysLogConfig ConfigOfLogging
        {
            // The ??= operator stores the lookup result; if that result is null, the lookup is
            // repeated on the next access.
            get => _configOfLogging ??= OzConfigManager.Instance.SelectByType<OzSysLogConfig>();
        }

        protected override void DoInitialize()
        {
            OzSystemLogger.Start();
        }

        private static OzFeatureLogging? _instance;

        public static OzFeatureLogging Instance
        {
            get
            {
                // This is double-checked locking. The outer test skips the lock once the instance
                // exists, and the inner test stops two threads that both saw null from each
                // creating an instance.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzFeatureLogging();
                        }
                    }
                }

                return _instance;
            }
        }

        private OzFeatureLogging()
        {
        }

        protected override OzFeature[] DoGetDependencies()
        {
            // The background feature is declared as a prerequisite of this one.
            return new OzFeature[] { OzFeatureBackground.Instance };
        }

        #region exceptions

        public static void LogGlobalException(Exception e)
        {
            //write errors to file
            lock (_sync)
            {
                try
                {
                    StringBuilder sb = new StringBuilder();

                    // The separator is added without a newline, so it shares a line with the
                    // timestamped message that follows.
                    sb.Append("-------------------------------------------");
                    sb.AppendLine(DateTime.Now.ToString() + " Global exception: " + e.Message);
                    sb.AppendLine(e.StackTrace);
                    if (e.InnerException != null)
                    {
                        // The inner exception is written with Append rather than AppendLine, so
                        // its message and stack trace run together on one line.
                        sb.Append("Inner exception: " + e.InnerException.Message);
                        sb.Append(e.InnerException.StackTrace);
                    }

                    ZenbeNex.AppendLineToFile(
                        Path.Combine(ZenbeNex.DataDir, "Logs", "GlobalExceptions.txt"), sb.ToString());
                }
                catch
                {
                    // Eat - alert not effect
                }
            }
        }

        public static void LogGlobalException(string errorMessage)
        {
            lock (_sync)
            {
                try
                {
                    StringBuilder sb = new StringBuilder();

                    sb.Append("-------------------------------------------");
                    sb.AppendLine(DateTime.Now.ToString() + " Global error message: " + errorMessage);
                    ZenbeNex.AppendLineToFile(
                        Path.Combine(ZenbeNex.DataDir, "Logs", "GlobalExceptions.txt"), sb.ToString());
                }
                catch
                {
                    // Eat - alert not effect
                }
            }
        }

        #endregion

        protected override void DoStart()
        {
        }

        protected override void DoStop()
        {
        }
    }
}
