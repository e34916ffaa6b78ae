/*
 * Listens to WMI for Plug and Play entities being added, changed or removed. It works out each
 * entity's device type from its class GUID and reports creations and deletions of the four
 * recognized types through the base class callbacks. The constructor builds and starts the watcher
 * at once, so events may arrive as soon as construction ends, and Stop tears it down. For every
 * event, each property that holds an embedded management object is inspected, and only a
 * recognized class GUID leads to a callback carrying the entity's DeviceID.
 */
using System;
using System.Management;

namespace Ozeki.Common
{
    /// <summary>
    /// Watches WMI every 3 seconds for Plug and Play devices being added or removed, and reports
    /// cameras, microphones, network adapters and speakers.
    /// </summary>
    public class PnPDeviceWatcher_Windows : OzPnPDeviceWatcher_Wrapper
    {
        /// <summary>
        /// Kept so that Stop can detach the exact delegate instance that was attached.
        /// </summary>
        private EventArrivedEventHandler _cameraEventHandler;
        private ManagementEventWatcher _cameraEvent;

        public PnPDeviceWatcher_Windows()
        {
            // https://stackoverflow.com/questions/7781737/c-sharp-usb-device-watcher
            WqlEventQuery query = new WqlEventQuery();
            // __InstanceOperationEvent covers creation, deletion and modification events alike;
            // DiscoverDevice later drops every kind except creation and deletion.
            query.EventClassName = "__InstanceOperationEvent";
            query.WithinInterval = TimeSpan.FromSeconds(3);
            query.Condition = @"TargetInstance ISA 'Win32_PnPEntity'";
            _cameraEvent = new ManagementEventWatcher(query);
            _cameraEventHandler = _watcher_EventArrived;
            _cameraEvent.EventArrived += _cameraEventHandler;
            _cameraEvent.Start();
        }

        public override void Stop()
        {
            // The null check and the reset to null make repeated Stop calls harmless.
            if (_cameraEvent != null)
            {
                _cameraEvent.Stop();
                _cameraEvent.EventArrived -= _cameraEventHandler;
                _cameraEvent.Dispose();
                _cameraEvent = null;
            }
            return;
        }

        private void _watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            Type ManagementBaseObjectType = typeof(ManagementBaseObject);

            foreach (PropertyData pdData in e.NewEvent.Properties)
            {
                DiscoverDevice(pdData, ManagementBaseObjectType, e);
            }
        }

        private void DiscoverDevice(PropertyData pdData, Type managementType, EventArrivedEventArgs e)
        {
            try
            {
                OzPnPDeviceType pnpType = OzPnPDeviceType.Unknown;

                ManagementBaseObject mbo = null;
                string deviceId = null;
                string guid = null;

                // Only properties whose runtime type is exactly ManagementBaseObject are read, so
                // plain values such as strings or numbers are skipped.
                if (pdData.Value != null && pdData.Value.GetType() == managementType)
                {
                    mbo = (ManagementBaseObject)pdData.Value;
                }
                else
                {
                    mbo = null;
                }

                if (mbo == null)
                    return;

                foreach (PropertyData prop in mbo.Properties)
                {
                    if (prop.Value != null)
                    {
                        // Properties can come in any order, so the type and ID are collected
                        // across the whole loop before anything is reported.
                        switch (prop.Name)
                        {
                            case "Caption":
                                var caption = prop.Value.ToString();
                                break;
                            case "DeviceID":
                                deviceId = prop.Value.ToString();
                                break;
                            case "ClassGuid":
                                guid = prop.Value.ToString();
                                // Only these four class GUIDs map to a type; any other GUID leaves
                                // pnpType Unknown and the entity is ignored.
                                switch (guid)
                                {
                                    case "{6bdd1fc6-810f-11d0-bec7-08002be2092f}":
                                        pnpType = OzPnPDeviceType.Camera;
                                        break;
                                    case "{c166523c-fe0c-4a94-a586-f1a80cfbbf3e}":
                                        pnpType = OzPnPDeviceType.Microphone;
                                        break;
                                    case "{4d36e972-e325-11ce-bfc1-08002be10318}":
                                        pnpType = OzPnPDeviceType.NetworkAdapter;
                                        break;
                                    case "{4d36e96c-e325-11ce-bfc1-08002be10318}":
                                        pnpType = OzPnPDeviceType.Speaker;
                                        break;
                                }
                                break;
                        }
                    }
                }

                if (pnpType == OzPnPDeviceType.Unknown)
                    return;

                // The event class decides the direction; modification events match neither case
                // and report nothing.
                switch (e.NewEvent.ClassPath.ClassName)
                {
                    case "__InstanceCreationEvent":
                        // deviceId is still null here if the entity had no DeviceID value.
                        base.CallOnPnpDeviceConnected(deviceId, pnpType);
                        break;
                    case "__InstanceDeletionEvent":
                        base.CallOnPnPDeviceDisconnected(deviceId, pnpType);
                        break;
                }
            }
            catch
            {
            }
        }
    }
}
