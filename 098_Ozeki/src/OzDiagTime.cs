/*
 * Records named timing laps. Each Measure takes the stopwatch's elapsed time, stores it under a
 * key and restarts the stopwatch. Selector adds an empty record that prints as a separator. Save
 * writes every record, one line each, to a text file named after the timer. All methods do nothing
 * while OzDiagTimeHandler.Enabled is false, and in that case Measure returns a zero span.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Ozeki
{
    public class OzDiagTime
    {
        private Stopwatch _stopWatch;

        public bool IsRunning { get; private set; }

        public string Name { get; set; }

        public List<DiagnosticTimeInfo> Infos { get; private set; }

        public OzDiagTime(string name)
        {
            Name = name;

            _stopWatch = new Stopwatch();

            Infos = new List<DiagnosticTimeInfo>();

            // TryAdd keeps the first timer registered under a name, so a later instance with the
            // same name still works but is not stored in the shared map.
            OzDiagTimeHandler.DiagTimes.TryAdd(name, this);

            return;
        }

        public TimeSpan Measure(string key)
        {
            if (OzDiagTimeHandler.Enabled == true)
            {
                // The stopwatch is not started before the first call, so the first call records
                // zero and only starts timing; later calls give the time since the previous
                // Measure.
                TimeSpan timeSpan = _stopWatch.Elapsed;

                _stopWatch.Restart();

                // The time is stored as TimeSpan text, e.g. 1.5 seconds becomes
                // "00:00:01.5000000".
                DiagnosticTimeInfo item = new DiagnosticTimeInfo(key, timeSpan.ToString());
                Infos.Add(item);

                return timeSpan;
            }

            return new TimeSpan();
        }

        public void Selector()
        {
            if (OzDiagTimeHandler.Enabled == true)
            {
                DiagnosticTimeInfo item = DiagnosticTimeInfo.Empty;
                Infos.Add(item);
            }
        }

        public void Save()
        {
            if (OzDiagTimeHandler.Enabled == true)
            {
                // FileMode.Create replaces any earlier file of the same name, and the path is
                // relative to the current working directory.
                using (FileStream fs = new FileStream(Name + ".txt", FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter writer = new StreamWriter(fs))
                    {
                         foreach (var item in Infos)
                        {
                            writer.WriteLine(item.ToString());
                        }
                    }
                }
            }
        }

        public void Clear()
        {
            if (OzDiagTimeHandler.Enabled == true) 
            {
                Infos.Clear();
            }
        }
        

        public void Reset()
        {
            if (OzDiagTimeHandler.Enabled == true)
            {
                // Stops and zeroes the stopwatch, so the next Measure records zero and starts a
                // new lap.
                _stopWatch.Reset();
            }
        }
    }
}
