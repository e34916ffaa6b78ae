/*
 * Keeps the devices (OzC connections) attached to one protocol, looks them up by address, name or
 * type, and starts or stops them as the port connects. Every read or change of the Devices
 * selection happens under deviceAccessLock. Connect connects each listed device and then marks the
 * manager connected, and Devices_OnItemAdded connects any device added while in that state.
 * AddDevice registers a device and, only when that exact instance was registered, raises
 * OnDeviceConnected, connects it and notifies OzFeatureSerialDevices; RemoveDevice does the
 * reverse for disconnection. The protocol's OnDisconnected event is passed on as this manager's
 * own OnDisconnected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Ozeki
{
    public class OzDeviceManager : OzManagedItem
    {
        public OzProtocolWithQ Protocol { get; private set; }

        OzConnectionState connectionState;

        object deviceAccessLock;

        /// <summary>
        /// Created in the constructor with OzConnectionManager.Instance as its source, and set to
        /// null by disposeDevices.
        /// </summary>
        OzItemManagerSelection<OzC> Devices;

        public string PortName
        {
            get {  return Protocol.LayerBelowToTheBottom.Name; }
        }

        public string PortNameNice
        {
            // Names without "(" are returned whole. Otherwise the text is cut at "(" and then at
            // the following ")" using the string helpers, to keep only the bracketed part.
            get
            {
                string name = Protocol.LayerBelowToTheBottom.Name;

                if (!name.Contains("("))
                    return name;

                CyneTraStrings.ChopFront(ref name, "(");
                return name.GetFront(")");
            }
        }

        /// <summary>
        /// Each device present now is connected while the lock is held. The Connected state is set
        /// afterwards, and from then on Devices_OnItemAdded connects new devices as they are added.
        /// </summary>
        public void Connect()
        {
            lock (deviceAccessLock)
            {
                foreach(OzC dev in Devices.Select().Query())
                {
                    dev.Connect();
                }
            }

            connectionState = OzConnectionState.Connected;
        }

        public void Disconnect()
        {
            // The state is set before the loop, so devices added from this point on are no longer
            // connected on arrival.
            connectionState = OzConnectionState.Disconnected;

            lock(deviceAccessLock)
            {
                foreach(OzC dev in Devices.Select().Query())
                {
                    dev.Disconnect("");
                }

                // Without MakePersistent the list is emptied on disconnect, so devices must be
                // created again after the next connect. A persistent list keeps them.
                if(!makePersistentCalled)
                { 
                    Devices.Clear();
                }
            }
        }

        /// <summary>
        /// Here the devices are the type of OzConnection, we can search here with the connection ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public OzC FindDeviceByID(string id)
        {
            // Only devices that implement IOzManagedDevice are checked, and they are compared by
            // Address, not by ID. Returns null when none matches.
            lock (deviceAccessLock)
                return Devices.FirstOrDefault(dev => dev is IOzManagedDevice && ((IOzManagedDevice)dev).Address == id);
        }

        /// <summary>
        /// Get devices attached to a protocol.
        /// </summary>
        /// <returns></returns>
        public OzC[] GetDevices()
        {
            // We use ToArray() here so we can nice lock without using foreach inside
            lock (deviceAccessLock)
                return Devices.Select().Query().ToArray();
        }

        /// <summary>
        /// Here this is the OzC_DeviceSerial, search by deviceID or device name
        /// </summary>
        /// <param name="idOrTypeName"></param>
        /// <returns></returns>
        public OzC FindDevice(string idOrTypeName)
        {
            // Only OzC_DeviceSerial devices are checked. The first one that matches any of the
            // keys in matchDeviceIDOrTypeName is returned, or null.
            lock (deviceAccessLock)
                return Devices.FirstOrDefault(dev => dev is OzC_DeviceSerial && matchDeviceIDOrTypeName(idOrTypeName, (OzC_DeviceSerial)dev));
        }

        public OzC FindDevice(Expression<Func<OzC, bool>> expression)
        {
            lock (deviceAccessLock)
                return Devices.Select().Where(expression).First();
        }

        public List<OzC> FindDevices(Expression<Func<OzC, bool>> expression)
        {
            lock (deviceAccessLock)
                return Devices.Select().Where(expression).Query();
        }

        public OzC FindDeviceByName(string name)
        {
            lock (deviceAccessLock)
                return Devices.FirstOrDefault(x => x.Name == name);
        }

        /// <summary>
        /// Matches the exact runtime type, so an instance of a subclass of T is not returned. The
        /// as-cast yields null when nothing matches.
        /// </summary>
        public T FindDeviceByType<T>() where T : OzC_DeviceSerial
        {
            lock (deviceAccessLock)
                return Devices.FirstOrDefault(dev => dev.GetType() == typeof(T)) as T;
        }

        /// <summary>
        /// Also an exact runtime-type match, but it returns every device of that type.
        /// </summary>
        public List<OzC> FindDevicesByType(Type T)
        {
            lock (deviceAccessLock)
                return Devices.Select().Where(dev=> dev.GetType()== T).Query();
        }

        /// <summary>
        /// Keys are tried in order: address, runtime class name, display name. For example,
        /// "OzDeviceSerialPolling" matches any device of that class, so FindDevice returns the
        /// first such device in list order.
        /// </summary>
        private static bool matchDeviceIDOrTypeName(string idOrTypeName, OzC_DeviceSerial dev)
        {
            if (dev.Address == idOrTypeName)
                return true;
            if (dev.GetType().Name == idOrTypeName)
                return true;
            if (dev.Name == idOrTypeName)
                return true;
            return false;
        }

        
       
        /// <summary>
        /// Here we create the device by its name (createDeviceName) if exists and give the ID and dispalyName if exists
        /// </summary>
        public OzC_DeviceSerial CreateDevice(string className, string deviceID, string deviceName)
        {
            // ====== INIT DEVICE ========
                     
            bool createErrorFlag;
            // createErrorFlag is not read here. Only a null device is treated as failure.
            var device = OzDeviceFactory.CreateDeviceInstance(this, className, deviceID, deviceName, out createErrorFlag);

            if (device == null)
            {
                OzLogger.Log(OzHW.LogSource, LogLevel.Warning, string.Format("{0} device type is not supported!", className));
                return null;
            }

            // add it in the list
            AddDevice(device);

            // return the device
            return device;
        }
        
        public event EventHandler<DeviceEventArgs> OnDeviceConnected;
        public event EventHandler<DeviceEventArgs> OnDeviceDisconnected;

        /// <summary>
        /// A device whose ID is already listed is logged and ignored, so the instance registered
        /// first stays. Devices_OnItemAdded takes deviceAccessLock again on the same thread, which
        /// lock allows.
        /// </summary>
        public void AddConnection(OzC device)
        {
            lock (deviceAccessLock)
            {
                if (Devices.ContainsKey(device.ID))
                {
                    OzLogger.Log(Protocol.M.LogSource, LogLevel.Warning, string.Format("Well known device: '" + device.ID + "'."));
                    return;
                }

                Devices.Add(device); // this will trigger Devices_OnItemAdded()
            }
        }
        
        public void AddDevice(OzC_DeviceSerial device)
        {
            AddConnection(device);

            // The connected event and Connect() run only when AddConnection registered this device.
            OzC registered;
            lock (deviceAccessLock)
                registered = Devices.ContainsKey(device.ID) ? Devices[device.ID] : null;

            // A rejected duplicate has the same ID but is a different object. Only reference
            // equality tells the two apart, so a rejected device is neither announced nor
            // connected.
            if (!ReferenceEquals(registered, device))
                return;

            CallOnDeviceConnected(device);
        }

        public void RemoveConnection(OzC device)
        {
            // Goes through the ID path, so OnDeviceDisconnected is raised when the device is an
            // OzC_DeviceSerial.
            RemoveDevice(device.ID);
        }

        /// <summary>
        /// for connections we not nessecseary to involve the Arduino list.
        /// </summary>
        /// <param name="predicate"></param>
        public void RemoveConnection(Expression<Func<OzC, bool>> predicate)
        {
            lock (deviceAccessLock)
            {
                // Removes every match of the compiled predicate and raises no disconnect events.
                Devices.Remove(predicate.Compile());
            }
        }

        /// <summary>
        /// Resolves to RemoveConnection(OzC) and from there to RemoveDevice(string).
        /// </summary>
        void RemoveDevice(OzC_DeviceSerial device)
        {
            RemoveConnection(device);
        }

        public void RemoveDevice(string deviceID)
        {
            OzC_DeviceSerial device;

            // Tries the argument as an ID first, then as the Address of a managed device, so
            // callers may pass either. Unknown values return without doing anything.
            lock (deviceAccessLock)
            {
                if (Devices.ContainsKey(deviceID))
                {
                    device = Devices[deviceID] as OzC_DeviceSerial;
                    Devices.Remove(deviceID, true);
                }
                else
                {
                    var conn = Devices.FirstOrDefault(dev => dev is IOzManagedDevice && ((IOzManagedDevice)dev).Address == deviceID);

                    if (conn == null) return;

                    device = conn as OzC_DeviceSerial;

                    Devices.Remove(conn.ID, true);
                }
                

            }

            // Events run after the lock is released, so handlers do not hold deviceAccessLock.
            // Connections that are not OzC_DeviceSerial are removed without events.
            if (device != null)
                CallOnDeviceDisconnected(device);
        }

        /// <summary>
        /// Detaches from the protocol before dropping the device list. The devices themselves are
        /// not disconnected here.
        /// </summary>
        protected override void SafeDispose()
        {
            unsubscribeFromProtocolEvents();
            disposeDevices();
        }

        private void disposeDevices()
        {
            if (Devices != null)
            {
                Devices.OnItemAdded -= Devices_OnItemAdded;
                Devices = null;
            }
        }

        public OzDeviceManager(OzProtocolWithQ portProtocol)
        {
            // Set first because subscribeToProtocolEvents attaches to this protocol's event.
            Protocol = portProtocol;
            subscribeToProtocolEvents();
            createDevices();
            connectionState = OzConnectionState.Disconnected;
            deviceAccessLock = new object();
        }

        private void createDevices()
        {
            // OzConnectionManager.Instance is the selection source that the flags in
            // SynchronizeSelectionSource refer to.
            Devices = new OzItemManagerSelection<OzC>(OzConnectionManager.Instance);
            Devices.OnItemAdded += Devices_OnItemAdded;
        }

        public void SynchronizeSelectionSource()
        {
            Devices.RenameItemIfSelectionSourceMember = true;
            Devices.RemoveFromSelectionSourceAsWell = true;
        }

        /// <summary>
        /// Make sure newly added devices are started if the port is open already.
        /// </summary>
        private void Devices_OnItemAdded(object sender, OzEventArgs<OzC> e)
        {
            lock(deviceAccessLock)
            {
                IOzManagedDevice device = e.Item as IOzManagedDevice;

                // Connections that are not IOzManagedDevice stay in the list but are neither
                // linked to this manager nor connected.
                if (device == null)
                    return;

                // Sets the manager as the device's DeviceManager before any Connect call.
                device.DeviceManager = this;

                if (connectionState == OzConnectionState.Connected)
                    device.Connect();
            }
        }

        private void subscribeToProtocolEvents()
        {
            Protocol.OnDisconnected += PortProtocol_OnDisconnected;            
        }

        private void unsubscribeFromProtocolEvents()
        {
            Protocol.OnDisconnected -= PortProtocol_OnDisconnected;
        }

        private void PortProtocol_OnDisconnected(object sender, OzConnEventArgs e)
        {
            CallOnProtocolDisconnected();
        }

        bool makePersistentCalled = false;

        

        /// <summary>
        /// Setting the flag also stops Disconnect from clearing the list. The config strings go to
        /// the selection unchanged.
        /// </summary>
        public void MakePersistent(params string[] config)
        {
            makePersistentCalled = true;
            Devices.MakePersistent(config);
        }

        public OzGPC Admin(OzEntityDescription desc, OzAdminTypeForSelection adminType = OzAdminTypeForSelection.GridWithForm)
        {
            return Devices.Admin(desc, adminType);
        }

        private void CallOnDeviceConnected(OzC_DeviceSerial dev)
        {
            // Handlers see the device before it is connected, and the serial-device feature is
            // told last. A handler exception is logged and does not stop the connect. The sender
            // is OzPortManager.Instance, not this manager.
            OzEventArgsExtension.Raise<DeviceEventArgs>(OnDeviceConnected, OzPortManager.Instance, new DeviceEventArgs(dev),
                exception => { OzLogger.Log(OzHW.LogSource, LogLevel.Error, string.Format("Error occured during OnDeviceConnected event. Device: {0}. Reason: {1}", dev.ToString(), exception.Message)); });

            dev.Connect();

            OzFeatureSerialDevices.Instance.CallOnSerialDeviceConnected(dev);
        }

        /// <summary>
        /// We add here the OzC_DeviceSerial type to get the deviceID and party parameter
        /// </summary>
        /// <param name="dev"></param>
        private void CallOnDeviceDisconnected(OzC_DeviceSerial dev)
        {
            // Handlers run before the device is disconnected, and their exceptions are logged
            // rather than thrown.
            OzEventArgsExtension.Raise<DeviceEventArgs>(OnDeviceDisconnected, OzPortManager.Instance, new DeviceEventArgs(dev),
                exception => { OzLogger.Log(OzHW.LogSource, LogLevel.Error, string.Format("Error occured during OnDeviceDisconnected event. Device: {0}. Reason: {1}", dev.ToString(), exception.Message)); });

            dev.Disconnect("");

            OzFeatureSerialDevices.Instance.CallOnSerialDeviceDisconnected(dev);
        }

        public event EventHandler<OzConnEventArgs> OnDisconnected;

        private void CallOnProtocolDisconnected()
        {
            // Unlike the device events, the sender is this manager, and the arguments carry the
            // protocol.
            OzEventArgsExtension.Raise<OzConnEventArgs>(OnDisconnected, this, new OzConnEventArgs(Protocol),
                exception => { OzLogger.Log(OzHW.LogSource, LogLevel.Error, string.Format("Error occured during OnProtocolDisconnected event. Protocol: {0}. Reason: {1}", Protocol.ToString(), exception.Message)); });
        }
    }
}
