/*
 * Creates or reuses serial device handlers by class name. RegisterDeviceType fills a locked map
 * from simple type name to assembly-qualified name. getDeviceHandlerType falls back on that map
 * only after several reflection lookups fail. CreateDeviceInstance first looks in the connection
 * manager for a device with a matching name and otherwise builds a new one. A device found there
 * is taken over: it is rebound to the calling device manager under the new address. All of this
 * runs under the same lock as registration.
 */
namespace Ozeki
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Ozeki;

    /// <summary>Device factory.</summary>
    public static class OzDeviceFactory
    {
        /// <summary>The registered device types.</summary>
        private static Dictionary<string, string> registeredDeviceTypes = new Dictionary<string, string>();

        /// <summary>Registers the device type described by devicetype.</summary>
        /// <param name="devicetype">Type of the devicetype.</param>
        public static void RegisterDeviceType(Type devicetype)
        {
            // Keys use the simple Name, so two types with the same name in different namespaces
            // collide and only the first one is kept.
            string typename = devicetype.Name;
            string qualifiedname = devicetype.AssemblyQualifiedName;
            lock (registeredDeviceTypes)
            {
                // A duplicate registration is logged and ignored rather than thrown, so
                // registering twice is harmless.
                if (!registeredDeviceTypes.ContainsKey(typename))
                {
                    try
                    {
                        registeredDeviceTypes.Add(typename, qualifiedname);
                    }
                    catch (Exception e)
                    {
                        // Failures here are only logged; the caller gets no error back.
                        OzLogger.Log(OzHW.LogSource, LogLevel.Warning, string.Format("Device factory could not register device {0}. Reason: {1}", typename, e.Message));
                    }
                }
                else
                {
                    OzLogger.Log(OzHW.LogSource, LogLevel.Warning, string.Format("Device factory could not register device {0}, because such a device already exists", typename));
                }
            }
        }

        /// <summary>Gets the device handler type.</summary>
        /// <param name="className">Name of the class.</param>
        /// <returns>The device handler type.</returns>
        private static Type getDeviceHandlerType(string className)
        {
            // Lookups are tried in order: namespace-qualified, then the shortened prefix, then the
            // raw name, then registered types.
            string ns = typeof(OzDeviceFactory).Namespace;
            // Type.GetType with a name that is not assembly-qualified searches only the calling
            // assembly and the core library, which is why further lookups follow.
            Type t = Type.GetType(string.Format("{0}.{1}", ns, className));
            if (t == null && className.StartsWith("Ozeki"))
            {
                // Replace changes every occurrence, so a name such as "OzekiSensor" is retried as
                // "OzSensor".
                t = OzReflection.FindTypeByName(className.Replace("Ozeki", "Oz"));
            }

            if (t == null)
            {
                t = OzReflection.FindTypeByName(className);
            }

            // Check registered types
            if (t == null)
            {
                lock (registeredDeviceTypes)
                {
                    if (registeredDeviceTypes.ContainsKey(className))
                    {
                        // The stored assembly-qualified name lets Type.GetType load the type from
                        // the assembly that registered it.
                        className = registeredDeviceTypes[className];
                        t = Type.GetType(className);
                    }
                }
            }

            return t;
        }

        /// <summary>Creates a new device instance.</summary>
        /// <param name="deviceManager">Manager for device.</param>
        /// <param name="className">Name of the class.</param>
        /// <param name="id">Identifier for the device.</param>
        /// <param name="nicename"> The nicename.</param>
        /// <param name="takeOver"> [out] Set when an existing device was taken over.</param>
        /// <returns>The new device instance.</returns>
        public static OzC_DeviceSerial CreateDeviceInstance(OzDeviceManager deviceManager, string className, string id, string nicename, out bool takeOver)
        {
            // takeOver is false on every path except the early return after a successful
            // take-over.
            takeOver = false;
            lock (registeredDeviceTypes)
            {
                if (string.IsNullOrEmpty(nicename))
                {
                    // An empty nice name falls back to the device ID, so the name match below
                    // still has something to compare.
                    nicename = id;
                }

                // Matches either the bare nice name or the port-prefixed form; for example, port
                // name "COM3" and nice name "A1" match an existing device named "A1" or "COM3_A1".
                OzC_DeviceSerial drv = OzConnectionManager.Instance.Select().Where(x => (x is OzC_DeviceSerial && ((x as OzC_DeviceSerial).Name == nicename || (x as OzC_DeviceSerial).Name == deviceManager.PortNameNice + "_" + nicename))).First() as OzC_DeviceSerial;
                OzC_DeviceSerial newDev = null;
                if (drv == null)
                {
                    newDev = createNewDeive(deviceManager, className, id, nicename);
                    // If the connection manager already lists an entry with the new device's ID,
                    // that entry becomes drv and is taken over below instead of being added.
                    drv = OzConnectionManager.Instance.Select().Where(x => newDev != null && x.ID == newDev.ID).First() as OzC_DeviceSerial;
                }

                if (drv != null)
                {
                    // takeOverDevice returns the device whenever drv is non-null, so any device
                    // found here is returned with takeOver set.
                    OzC_DeviceSerial takeOverDev = takeOverDevice(drv, deviceManager, id);
                    if (takeOverDev != null)
                    {
                        takeOver = true;

                        return takeOverDev;
                    }
                }

                // A new device is added to the connection manager only when no existing entry was
                // found for it.
                if (drv == null && newDev != null)
                {
                    drv = newDev;
                    OzConnectionManager.Instance.Add(drv);
                }

                return drv;
            }
        }

        private static OzC_DeviceSerial createNewDeive(OzDeviceManager deviceManager, string className, string device_id, string nicename)
        {
            // An unresolvable class name yields null, and CreateDeviceInstance then returns null.
            Type tipus = getDeviceHandlerType(className);
            if (tipus == null)
            {
                return null;
            }

            try
            {
                // Needs a parameterless constructor; a type that is not an OzC_DeviceSerial fails
                // the cast, which is caught and logged as a null result.
                OzC_DeviceSerial dev = (OzC_DeviceSerial)Activator.CreateInstance(tipus);
                // InitDevice sets manager, ID and name before initWithDeviceManager runs.
                dev.InitDevice(deviceManager, device_id, nicename);
                dev.initWithDeviceManager();
                return dev;
            }
            catch (Exception e)
            {
                OzLogger.Log(OzHW.LogSource, LogLevel.Warning, string.Format("Could not create device instance of {0}. Reason: {1}", className, e.Message));
            }

            return null;
        }

        private static OzC_DeviceSerial takeOverDevice(OzC_DeviceSerial d, OzDeviceManager deviceManager, string device_id)
        {
            if (d == null)
            {
                return null;
            }

            // The device is removed under its old address before Address changes, so the manager
            // keeps no entry under the stale key.
            deviceManager.RemoveDevice(d.Address);
            d.DeviceManager = deviceManager;
            if (d.Address != device_id)
            {
                // A changed ID is only logged; the device keeps its identity and takes the new
                // address.
                OzLogger.Log(d.LogSource, LogLevel.Warning, "Device ID changed from '" + d.Address + "' to '" + device_id + "'");
            }

            if (d != null)
            {
                d.Address = device_id;
            }

            // The device is re-added under the new address, then re-initialised against its new
            // manager.
            deviceManager.AddDevice(d);
            d.initWithDeviceManager();

            return d;
        }
    }
}
