/*
 * Keeps an in-memory list of log messages capped at MaxLogCount, guarded by one lock object, and
 * raises Logged for each message that Add accepts. Get returns copies, and returns empty lists
 * while Enabled is false even though Add keeps storing. SaveToFile writes the stored lines
 * regardless of Enabled. An RtspLog is created alongside and is disposed with this object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;

namespace Ozeki.Camera
{
    public class CameraLog
    {
        List<OzLogMessage> _logs;
        static readonly OzLogSource LogSource = OzLogSource.Create("Log");

        bool _enabled;
        /// <summary>
        /// Lock object for _logs; after construction, every list access in Add, Clear, Get and
        /// SaveToFile goes through it.
        /// </summary>
        object _sncy;

        public event EventHandler<CameraEnableLogArgs> EnableChanged;

        void OnEnableChanged(bool enable)
        {
            var handler = EnableChanged;
            if (handler != null)
            {
                handler(this, new CameraEnableLogArgs(enable));
            }
        }

        public event EventHandler<CameraLogArgs> Logged;

        void OnLogged(OzLogMessage message)
        {
            var handler = Logged;
            if (handler != null)
            {
                handler(this, new CameraLogArgs(message));
            }
        }

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            // Raises EnableChanged on every assignment, even when the value does not change.
            set
            {
                _enabled = value;
                OnEnableChanged(value);
            }
        }
        public int MaxLogCount { get; set; }
        public RtspLog Rtsp { get; private set; }

        public CameraLog()
        {
            _logs = new List<OzLogMessage>();
            _sncy = new object();
            _enabled = false;

            // Default cap; once 1000 entries are stored, each Add drops the oldest entry before
            // appending.
            MaxLogCount = 1000;

            // These two Debug entries go straight into the list, so no Logged event is raised for
            // them.
            _logs.Add(new OzLogMessage(LogSource, LogLevel.Debug, string.Empty, "Logger created. Ozeki SDK v{" + VersionHelper.GetSDKVersionString() + "}", false));
            _logs.Add(new OzLogMessage(LogSource, LogLevel.Debug, string.Empty, "OS: {" + CommonOS.GetOsVersion(false) + "}", false));
            Rtsp = new RtspLog();
        }

        public void Clear()
        {
            lock (_sncy)
            {
                _logs.Clear();
            }
        }

        public void Add(OzLogMessage message)
        {
            // Null is ignored here, so Logged never carries a null message.
            if (message == null)
                return;

            lock (_sncy)
            {
                // Trims oldest entries first until there is room for one more; if MaxLogCount
                // drops from 1000 to 10 while 1000 entries are stored, this removes 991 and the
                // list ends at 10 after the append.
                while (_logs.Count >= MaxLogCount)
                {
                    _logs.RemoveAt(0);
                }

                _logs.Add(message);
                // Logged is raised while the lock is held; the lock is reentrant, so a handler may
                // call Get on the same thread, but other threads wait until handlers return.
                OnLogged(message);
            }
        }

        public List<OzLogMessage> Get()
        {
            lock (_sncy)
            {
                // Returns a copy, so callers can enumerate it while other threads keep adding.
                if (Enabled)
                    return new List<OzLogMessage>(_logs);
                else
                    return new List<OzLogMessage>();
            }
        }

        public List<OzLogMessage> Get(LogLevel level)
        {
            lock (_sncy)
            {
                // Matches the exact level only, not that level and above.
                if (Enabled)
                    return _logs.Where(x => x.LogLevel == level).ToList();
                else
                    return new List<OzLogMessage>();
            }
        }

        public bool SaveToFile(string path)
        {
            lock (_sncy)
            {
                try
                {
                    // Any exception, such as a bad path or an I/O error, turns into false instead
                    // of propagating; WriteAllLines replaces an existing file.
                    var stringList = _logs.ConvertAll(x => x.ToString());
                    System.IO.File.WriteAllLines(path, stringList);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public bool SaveToFile(string path, LogLevel level)
        {
            lock (_sncy)
            {
                try
                {
                    // Same as the other overload, but writes only messages whose level equals the
                    // given one.
                    var stringList = _logs.Where(x => x.LogLevel == level).ToList().ConvertAll(x => x.ToString());
                    System.IO.File.WriteAllLines(path, stringList);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Disposes only the RTSP log; the main list is left as it is.
        /// </summary>
        public void Dispose()
        {
            if (Rtsp != null)
            {
                Rtsp.Dispose();
            }
        }
    }
}
