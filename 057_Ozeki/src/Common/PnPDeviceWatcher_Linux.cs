/*
 * Reports camera plug and unplug events by watching /dev for entries whose names start with video.
 * Each created entry is reported as a connected camera and each deleted entry as a disconnected
 * one, keyed by the entry's full path. Stop unhooks the handlers and disposes the watcher.
 */
using Ozeki;

namespace Ozeki.Common
{
    using System.IO;

    public class PnPDeviceWatcher_Linux : OzPnPDeviceWatcher_Wrapper
    {
        private FileSystemWatcher _cameraDiscover;
        public PnPDeviceWatcher_Linux()
        {
            // If the watcher can't be created or started, the exception is swallowed and no camera
            // events are raised, and a watcher that fails while starting is not disposed.
            try
            {
                this._cameraDiscover = new FileSystemWatcher("/dev");
                this._cameraDiscover.Filter = "video*";
                this._cameraDiscover.Created += this.HandleCreated;
                this._cameraDiscover.Deleted += this.HandleDeleted;
                this._cameraDiscover.EnableRaisingEvents = true;
            }
            catch { }
        }
        public override void Stop()
        {
            // A watcher that could not be created leaves this field null, so Stop does nothing.
            if (this._cameraDiscover != null)
            {
                this._cameraDiscover.EnableRaisingEvents = false;
                this._cameraDiscover.Created -= this.HandleCreated;
                this._cameraDiscover.Deleted -= this.HandleDeleted;
                this._cameraDiscover.Dispose();
            }
        }

        private void HandleCreated(object sender, FileSystemEventArgs e)
        {
            base.CallOnPnpDeviceConnected(e.FullPath, OzPnPDeviceType.Camera);
        }

        private void HandleDeleted(object sender, FileSystemEventArgs e)
        {
            base.CallOnPnPDeviceDisconnected(e.FullPath, OzPnPDeviceType.Camera);
        }
    }
}
