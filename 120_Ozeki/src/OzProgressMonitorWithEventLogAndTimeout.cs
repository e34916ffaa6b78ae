/*
 * Adds event-log entries to the timeout-based progress monitor. Each callback logs a message with
 * the prefix to the log sources, then forwards to the base so timeout tracking and events still
 * run. The single-source constructor wraps its source in a one-element array, so both constructors
 * store an array.
 */
using Ozeki;

namespace Ozeki
{
    public class OzProgressMonitorWithEventLogAndTimeout : OzProgressMonitorWithTimeout
    {
        private OzLogSource[] _logSource;
        private string _logMessagePrefix;
        public OzProgressMonitorWithEventLogAndTimeout(OzLogSource[] logSource, string logMessagePrefix, ActionWithObject timeoutAction, int timeoutInSeconds = 10)
            : base(timeoutAction, timeoutInSeconds)
        {
            _logSource = logSource;
            _logMessagePrefix = logMessagePrefix;
        }
        /// <summary>
        /// Like the array constructor, the timeout defaults to 10 seconds when not given.
        /// </summary>
        public OzProgressMonitorWithEventLogAndTimeout(OzLogSource logSource, string logMessagePrefix, ActionWithObject timeoutAction, int timeoutInSeconds = 10)
            : base(timeoutAction, timeoutInSeconds)
        {
            _logSource = new OzLogSource[] { logSource };
            _logMessagePrefix = logMessagePrefix;
        }
        public override void Started(object stateObject)
        {
            // Locking on the source array keeps each log write and its base call together, so
            // concurrent callbacks on one monitor cannot interleave them.
            lock (_logSource)
            {
                OzLogger.Log(_logSource, LogLevel.Information, _logMessagePrefix + " started.");
                base.Started(stateObject);
            }
        }
        public override void ProgressUpdated_Download(int percent, long completedData, long totalData, object stateObject)
        {
            lock (_logSource)
            {
                // With prefix "Update" and percent 40 this logs "Update progress: 40%".
                OzLogger.Log(_logSource, LogLevel.Information, _logMessagePrefix + " progress: " + percent.ToString() + "%");
                base.ProgressUpdated_Download(percent, completedData, totalData, stateObject);
            }
        }
        public override void Completed(object stateObject)
        {
            lock (_logSource)
            {
                OzLogger.Log(_logSource, LogLevel.Information, _logMessagePrefix + " completed.");
                base.Completed(stateObject);
            }
        }
        public override void Failed(object stateObject)
        {
            lock (_logSource)
            {
                // Failure is logged at Warning; the other callbacks log at Information.
                OzLogger.Log(_logSource, LogLevel.Warning, _logMessagePrefix + " failed.");
                base.Failed(stateObject);
            }
        }
    }
}
