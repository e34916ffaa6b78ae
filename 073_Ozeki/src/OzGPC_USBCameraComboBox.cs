/*
 * A combo box listing the video devices that OzWebCameraFactory reports. It is refilled and
 * redrawn whenever the plug-and-play watcher signals a camera change. Its form value is the
 * selected device object, not the submitted text.
 */
namespace Ozeki
{
    public class OzGPC_USBCameraComboBox : OzGPC_ComboBox<OzBaseVideoDeviceInfo>
    {
        public OzGPC_USBCameraComboBox(string name)
            : this()
        {
            Name = name;
        }

        public OzGPC_USBCameraComboBox()
        {
            GetCameraList();

            // With no watcher instance at construction, the list is filled once and this control
            // never refreshes it.
            if(OzPnPDeviceWatcher_Wrapper.Instance != null)
                OzPnPDeviceWatcher_Wrapper.Instance.OnCameraChanged += WebCameraFactory_ChangedCameraList;
        }

        private void WebCameraFactory_ChangedCameraList(object sender, OzPnPArgs e)
        {
                GetCameraList();
                Refresh();
        }

        private void GetCameraList()
        {
            // Clears first, so a refill replaces the devices instead of appending to them.
            Clear();

            var devices = OzWebCameraFactory.Instance.GetDevices();
            AddOption(devices);
        }

        public override void SetValue(object value)
        {
            if (value is OzBaseVideoDeviceInfo)
                Value = (OzBaseVideoDeviceInfo)value;
        }

        /// <summary>
        /// The submitted text plays no part; the result is the current selection, and parsing
        /// cannot fail.
        /// </summary>
        public override bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            to = Value;
            return true;
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                // Unsubscribes first, so a camera change cannot refill a control that is being
                // disposed; each device option is then disposed.
                if(OzPnPDeviceWatcher_Wrapper.Instance != null)
                    OzPnPDeviceWatcher_Wrapper.Instance.OnCameraChanged -= WebCameraFactory_ChangedCameraList;

                if (Options != null)
                {
                    for (var i = 0; i < Options.Count; i++)
                    {
                        Options[i].Dispose();
                        Options[i] = null;
                    }
                    Options = null;
                }

                base.Dispose();
            }
        }
    }
}
