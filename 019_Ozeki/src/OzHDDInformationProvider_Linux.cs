/*
 * Names disks from sysfs and reports drive plug and unplug events on Linux. Except on a Raspberry
 * Pi, the constructor watches the first of /media/user/, /dev/disk/by-label/ and /dev/disk/by-id/
 * that exists, and creates /media/user/ if none does. A deletion reports a change at once. A
 * creation snapshots the drive list and starts a 500 ms timer, which reports once the count or the
 * names differ from the snapshot and then stops itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Ozeki
{
    public class OzHDDInformationProvider_Linux : OzHDDInformationProvider
    {
        Timer _timer = new Timer(500);
        private List<DriveInfo> _prevDrives;

        public static void TakeOver()
        {
            SetInstance(new OzHDDInformationProvider_Linux());
        }

        public override string Name(int index)
        {
            var linuxDriveName = string.Empty;
            // The pattern "sd?" matches sd plus exactly one character, and mmcblk devices are used
            // only when no sd device exists, so index counts within one family.
            var path = Directory.GetDirectories("/sys/class/block/", "sd?");

            if (path.Length == 0)
            {
                path = Directory.GetDirectories("/sys/class/block/", "mmcblk?");
            }

            // An index beyond the device count, or a device with no name file, gives an empty
            // string.
            if (path.Length > index)
            {
                var drivernamepath = path[index] + "/device/name";

                if (File.Exists(drivernamepath))
                {
                    linuxDriveName = File.ReadAllLines(drivernamepath)[0];
                }
            }
            return linuxDriveName;
        }

        static FileSystemWatcher _fileSystemWatcher;

        public OzHDDInformationProvider_Linux()
        {
            if (CyneTraWindows.IsRunningOnPi())
            {
                return;
            }

            // Any failure while creating the watcher is swallowed. The watcher then stays null and
            // no drive events are reported; Stop checks for null.
            try
            {
                if (Directory.Exists("/media/user/"))
                {
                    _fileSystemWatcher = new FileSystemWatcher("/media/user/");
                }
                else if (Directory.Exists("/dev/disk/by-label/"))
                {
                    _fileSystemWatcher = new FileSystemWatcher("/dev/disk/by-label/");
                }
                else if (Directory.Exists("/dev/disk/by-id/"))
                {
                    _fileSystemWatcher = new FileSystemWatcher("/dev/disk/by-id/");
                }
                else
                {
                    ZenbeNex.CreateDir("/media/user/");
                    _fileSystemWatcher = new FileSystemWatcher("/media/user/");
                }

                _fileSystemWatcher.EnableRaisingEvents = true;

                _fileSystemWatcher.Deleted += OnDriveUnPlugged;
                _fileSystemWatcher.Created += OnDrivePlugged;
            }
            catch
            {
            }
        }

        public void OnDriveUnPlugged(object sender, FileSystemEventArgs e)
        {
            CallonDriverChanged();
        }

        public void OnDrivePlugged(object sender, FileSystemEventArgs e)
        {
            // The snapshot is taken right at the filesystem event, so each timer tick compares
            // against the list from before the new drive appeared.
            _prevDrives = GetDriveInfos();
            _timer.Start();
            _timer.Elapsed += _timer_Elapsed;
        }

        private void LinuxDriveChange()
        {
            // Stopping the timer and detaching the handler ends polling until the next plug event.
            _timer.Stop();
            _timer.Elapsed -= _timer_Elapsed;
            CallonDriverChanged();
        }

        void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var newDrives = GetDriveInfos();

            if (_prevDrives == null || _prevDrives.Count != newDrives.Count)
            {
                LinuxDriveChange();
                return;
            }

            for (int i = 0; i < newDrives.Count; i++)
            {
                // Drives are compared position by position, so a reordering also counts as a
                // change. With no difference, polling continues every 500 ms.
                if (newDrives[i].Name != _prevDrives[i].Name)
                {
                    LinuxDriveChange();
                    return;
                }
            }
        }

        public override void Stop()
        {
            if (_started && _fileSystemWatcher != null)
            {
                _fileSystemWatcher.EnableRaisingEvents = false;
            }
        }
    }
}
