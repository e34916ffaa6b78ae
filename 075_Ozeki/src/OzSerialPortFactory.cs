/*
 * Keeps one static registry from port name to port object, guarded by locking the dictionary, and
 * builds port objects from configs. Registering or unregistering a port also updates
 * OzSerialPortList's virtual-port list and notifies OzSerialPortPresence. CreateSerialInstance
 * returns a new object of the registered port's type for a known name; otherwise it creates an
 * OzSerialPort and records it under that name.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
	public static class OzSerialPortFactory
	{

		static OzSerialPortFactory()
		{
			RegisteredPorts = new Dictionary<string, OzP>();
		}

		private static Dictionary<string, OzP> RegisteredPorts { get; set; }

		public static void UnRegisterPort(OzP serialPort)
		{
			lock (RegisteredPorts)
			{
				RegisteredPorts.Remove(serialPort.Config.Name);
			}
			OzSerialPortList.UnRegisterPort((serialPort.Config).Name);
			OzSerialPortPresence.Instance.CallOnVirtualPortDestroyed(serialPort.Config.Name);
		}

		public static void RegisterPort(OzP serialPort)
		{
			lock (RegisteredPorts)
			{
				// A duplicate name keeps the first port, but the list update and the presence
				// notification still run.
				if (!RegisteredPorts.ContainsKey(serialPort.Config.Name))
					RegisteredPorts.Add(serialPort.Config.Name, serialPort);
			}
			OzSerialPortList.RegisterPort((serialPort.Config).Name);
			OzSerialPortPresence.Instance.CallOnVirtualPortCreated(serialPort.Config.Name);
		}

		public static OzP CreateSerialInstance(OzConf_P conf)
		{
			// A null name yields null.
			if (conf.Name == null)
				return null;

			OzP result;
			lock (RegisteredPorts)
			{
				if (RegisteredPorts.ContainsKey(conf.Name))
				{
					result = RegisteredPorts[conf.Name];
					// The registered object only supplies the type. A fresh instance is built with
					// conf, so that type needs a constructor taking one config argument, or
					// Activator throws MissingMethodException.
					object instance = Activator.CreateInstance(result.GetType(), conf);
					if (instance == null) return null;
					return instance as OzP;
				}
				else
				{
					// This port is recorded in the registry only, without the OzSerialPortList
					// update and the presence notification that RegisterPort performs.
					result = new OzSerialPort(conf);
					RegisteredPorts.Add(conf.Name, result);
				}
				return result;
			}
		}

		public static OzP CreateSerialInstance(OzClientManager accMan, OzConf_P acc)
		{
			var p = CreateSerialInstance(acc);
			p.ClientManager = accMan;
			return p;
		}
	}
}
