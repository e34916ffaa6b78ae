/*
 * Watches Windows Management Instrumentation for plug and play entities and turns their appearance
 * or removal into .NET events. Start builds one watcher for creation events of any
 * Win32_PnPEntity, not only USB devices. Its handler logs every property of the new entity at
 * debug level and then raises OnUSBDeviceChange, and Stop unsubscribes, stops and disposes that
 * watcher. The attached and detached watcher pairs follow the same pattern for creation and
 * deletion, each raising its specific event before the generic change event. Each watcher field is
 * set by its start method and set back to null by its stop method.
 */
using System;
using System.Management;

namespace Ozeki
{
    public class OzUSBDiscovery
    {
        public event EventHandler OnUSBDeviceChange;

        public event EventHandler OnUSBDeviceAttached;

        public event EventHandler OnUSBDeviceDetached;

        private ManagementEventWatcher watcherAll;

        private ManagementEventWatcher watcherAttached;

        private ManagementEventWatcher watcherDetached;

        public void Start()
        {
            startGenericUSBAttachmentEventWatcher();
        }

        public void Stop()
        {
            stopGenericUSBAttachmentEventWatcher();
        }

        private void startGenericUSBAttachmentEventWatcher()
        {
            watcherAll = new ManagementEventWatcher();
            // WITHIN 2 makes WMI poll for new instances every 2 seconds, so the event can lag the
            // actual plug-in by up to that interval.
            WqlEventQuery query = new WqlEventQuery("SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity'");
            watcherAll.EventArrived += DeviceEvent;
            watcherAll.Query = query;
            watcherAll.Start();
        }

        private void stopGenericUSBAttachmentEventWatcher()
        {
            // Any exception is swallowed, including the one from a null watcher when Start never
            // ran or Stop is called twice, so Stop can be called in any state.
            try
            {
                // Unsubscribing first keeps an event that arrives during teardown from reaching
                // DeviceEvent.
                watcherAll.EventArrived -= DeviceEvent;
                watcherAll.Stop();
                watcherAll.Dispose();
                watcherAll = null;
            }
            catch
            {
            }
        }

        private void DeviceEvent(object sender, EventArrivedEventArgs e)
        {
            // TargetInstance is the entity the event is about; each of its properties is logged as
            // one name = value line.
            ManagementBaseObject obj = (ManagementBaseObject)e.NewEvent["TargetInstance"];
            OzLogger.Log(OzFeatureUSB.Instance.LogSource, LogLevel.Debug, "Plug and play event happened.");
            foreach (PropertyData prop in obj.Properties)
            {
                OzLogger.Log(OzFeatureUSB.Instance.LogSource, LogLevel.Debug, "Discovery: " + prop.Name + " = " + prop.Value);
            }

            // Subscribers hear of the change only after logging finishes, on the thread that
            // delivers the WMI event.
            OnUSBDeviceChange.Raise(this);
        }

        private void startGenericUSBAttachedEventWatcher()
        {
            watcherAttached = new ManagementEventWatcher();
            WqlEventQuery query = new WqlEventQuery("SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity'");
            watcherAttached.EventArrived += DeviceAttachedEvent;
            watcherAttached.Query = query;
            watcherAttached.Start();
        }

        private void stopGenericUSBAttachedEventWatcher()
        {
            try
            {
                watcherAttached.EventArrived -= DeviceAttachedEvent;
                watcherAttached.Stop();
                watcherAttached.Dispose();
                watcherAttached = null;
            }
            catch
            {
            }
        }

        private void DeviceAttachedEvent(object sender, EventArrivedEventArgs e)
        {
            ManagementBaseObject obj = (ManagementBaseObject)e.NewEvent["TargetInstance"];
            foreach (PropertyData prop in obj.Properties)
            {
                OzLogger.Log(OzFeatureUSB.Instance.LogSource, LogLevel.Debug, "Discovery: " + prop.Name + " = " + prop.Value);
            }

            // The specific event fires before the generic change event, so a handler of both sees
            // the attach first.
            OnUSBDeviceAttached.Raise(this);
            OnUSBDeviceChange.Raise(this);
        }

        private void startGenericUSBDetachedEventWatcher()
        {
            watcherDetached = new ManagementEventWatcher();
            // Deletion events match a Win32_PnPEntity that disappears, which is how a device
            // removal shows up.
            WqlEventQuery query = new WqlEventQuery("SELECT * FROM __InstanceDeletionEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity'");
            watcherDetached.EventArrived += DeviceDetachedEvent;
            watcherDetached.Query = query;
            watcherDetached.Start();
        }

        private void stopGenericUSBDetachedEventWatcher()
        {
            try
            {
                watcherDetached.EventArrived -= DeviceDetachedEvent;
                watcherDetached.Stop();
                watcherDetached.Dispose();
                watcherDetached = null;
            }
            catch
            {
            }
        }

        private void DeviceDetachedEvent(object sender, EventArrivedEventArgs e)
        {
            // For a deletion, TargetInstance holds the entity as it was before it went away.
            ManagementBaseObject obj = (ManagementBaseObject)e.NewEvent["TargetInstance"];
            foreach (PropertyData prop in obj.Properties)
            {
                OzLogger.Log(OzFeatureUSB.Instance.LogSource, LogLevel.Debug, "Discovery: " + prop.Name + " = " + prop.Value);
            }

            OnUSBDeviceDetached.Raise(this);
            OnUSBDeviceChange.Raise(this);
        }
    }
}
