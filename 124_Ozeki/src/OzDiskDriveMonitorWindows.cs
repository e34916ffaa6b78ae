using System.Management;

namespace Ozeki
{
    /// <summary>
    /// Tells the program's disk drive monitor (OzFeatureMyComputer.DiskDriveMonitor) when Windows
    /// reports a volume arriving or leaving (WMI Win32_VolumeChangeEvent), while the computer
    /// feature runs.
    /// </summary>
    public class OzDiskDriveMonitorWindows
    {
        static ManagementEventWatcher _watcher;

        public static void TakeOver()
        {
            OzFeatureMyComputer.Instance.RegisterStartActions(DoStart);
            OzFeatureMyComputer.Instance.RegisterStopActions(DoStop);
        }

        private static void DoStart()
        {
            _watcher = new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM Win32_VolumeChangeEvent"));
            _watcher.EventArrived += (sender, e) => OzFeatureMyComputer.DiskDriveMonitor.CallOnDriveInformationChanged(sender);
            _watcher.Start();
        }

        private static void DoStop()
        {
            if (_watcher == null)
                return;
            _watcher.Stop();
            _watcher.Dispose();
            _watcher = null;
        }
    }
}
