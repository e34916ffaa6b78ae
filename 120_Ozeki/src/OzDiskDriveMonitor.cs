/*
 * Implements the drive monitor interface with no detection of its own: start and stop do nothing,
 * and the change event fires only when a caller invokes it.
 */
using System;

namespace Ozeki
{
    public class OzDiskDriveMonitor : IOzDiskDriveMonitor
    {
        public event EventHandler? OnDriveInformationChanged;

        public void CallOnDriveInformationChanged(object sender)
        {
            OnDriveInformationChanged.Raise(sender, EventArgs.Empty);
        }

        public void StartDetectDrivePresenceMonitor()
        {
        }

        public void StopDetectDrivePresenceMonitor()
        {
        }

        /// <summary>
        /// Reports running whether or not start was called.
        /// </summary>
        public bool Started => true;
    }
}
