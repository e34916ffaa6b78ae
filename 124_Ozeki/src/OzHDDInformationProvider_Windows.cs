/*
 * Reports drive changes to the base provider through a WMI volume-change watcher that starts in
 * the constructor. Disk drive captions are read from WMI on demand.
 */
using System.Collections.Generic;
using System.Management;

namespace Ozeki
{
    public class OzHDDInformationProvider_Windows : OzHDDInformationProvider
    {
        public static void TakeOver()
        {
            SetInstance(new OzHDDInformationProvider_Windows());
        }

        /// <summary>
        /// This field is static, so constructing another instance replaces the watcher started by
        /// the earlier one.
        /// </summary>
        static ManagementEventWatcher _watcher;

        public OzHDDInformationProvider_Windows()
        {
            _watcher = new ManagementEventWatcher();

            // Listens for event types 1 to 4. Each arrival only calls CallonDriverChanged and
            // passes no event details.
            WqlEventQuery query = new WqlEventQuery("SELECT * FROM Win32_VolumeChangeEvent WHERE EventType = 1  or EventType = 2 or EventType = 3 or EventType = 4");
            _watcher.EventArrived += new EventArrivedEventHandler(Watcher_EventArrived);
            _watcher.Query = query;

            _watcher.Start();
        }

        void Watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            CallonDriverChanged();
        }

        /// <summary>
        /// Queries all disk drive captions on every call. A negative or too-large index, or a
        /// failed query, yields an empty string.
        /// </summary>
        public override string Name(int index)
        {
            List<string> names = OzWindowsIdentifier.Identifiers<string>("Win32_DiskDrive", "Caption");
            if (names != null && names.Count > index && index >= 0)
            {
                return names[index];
            }
            return string.Empty;
        }

        public override void Stop()
        {
            if (_started)
            {
                _started = false;
                _watcher.EventArrived -= new EventArrivedEventHandler(Watcher_EventArrived);
                _watcher.Stop();
            }
        }
    }
}
