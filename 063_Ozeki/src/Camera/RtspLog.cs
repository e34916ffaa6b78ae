/*
 * Collects RTSP log messages in an unbounded list guarded by a lock, hands out copies through
 * GetHeads and writes text through SaveToFile. Only this assembly can add or clear entries.
 * Dispose empties the list, and the object can still be used afterwards.
 */
using System;
using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki.Camera
{
    public class RtspLog : IRtspLog, IDisposable
    {
        private object _sync;
        private List<OzLogMessage> _messages;

        public bool Enabled { get; set; }

        public List<OzLogMessage> GetHeads()
        {
            lock (_sync)
            {
                // Returns a copy, so callers can enumerate it while Add runs on another thread.
                return new List<OzLogMessage>(_messages);
            }
        }

        internal void Add(OzLogMessage msg)
        {
            lock (_sync)
            {
                // Unlike CameraLog, there is no cap, so the list grows until Clear or Dispose
                // runs.
                _messages.Add(msg);
            }
        }

        internal void Clear()
        {
            lock (_sync)
            {
                _messages.Clear();
            }
        }

        public RtspLog()
        {
            Enabled = true;
            _messages = new List<OzLogMessage>();
            _sync = new object();
        }

        public bool SaveToFile(string path)
        {
            lock (_sync)
            {
                try
                {
                    // Writes every message regardless of Enabled; any exception, such as an
                    // invalid path, gives false, and WriteAllLines replaces an existing file.
                    var stringList = _messages.ConvertAll(x => x.ToString());
                    System.IO.File.WriteAllLines(path, stringList);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public void Dispose()
        {
            lock (_sync)
            {
                _messages.Clear();
            }
        }
    }
}
