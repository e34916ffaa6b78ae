using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ozeki
{
	/// <summary>
	/// Keeps the list of registered virtual ports and merges it with the ports reported by the
	/// presence monitor. The virtual list is guarded by locking on the list itself.
	/// </summary>
	public static class OzSerialPortList
	{
		private static List<string> virtualPorts;
		private static IPortPresenceMonitor portPresenceMonitor;
		private static string[] portListCache;
		private static object queryLock;

		/// <summary>
		/// If no monitor factory was set before this type is first touched, the monitor stays null
		/// and GetPortList returns an empty array for the life of the process.
		/// </summary>
		static OzSerialPortList()
		{
			virtualPorts = new List<string>();
			queryLock = new object();
			var factory = OzPortPresenceMonitor_Factory.Instance;
			if (factory == null) return;
			portPresenceMonitor = factory.GetMonitor();
		}

		/// <summary>
		/// Inserting a port into the port list so the port in question is displayed as alive.
		/// This function is usually called by modems during their initialization.
		/// </summary>
		/// <param name="portName">port name</param>
		public static void RegisterPort(string portName)
		{
			// Inserting a port into the port list.
			lock (virtualPorts)
			{
				if (virtualPorts.Contains(portName))
					return;
				virtualPorts.Add(portName);
			}
		}

		/// <summary>
		/// Delete a port from the port list so the port in question is displayed as dead.
		/// This function is usually called by modems when they are terminated.
		/// </summary>
		/// <param name="portName">port name</param>
		public static void UnRegisterPort(string portName)
		{
			// Deleting a port from the list.
			lock (virtualPorts)
			{
				if (!virtualPorts.Contains(portName)) return;
				virtualPorts.Remove(portName);
			}
		}

		public static bool IsVirtualPort(string portName)
		{
			var result = false;
			lock (virtualPorts)
			{
				result = virtualPorts.Contains(portName);
			}
			return result;
		}

		/// <summary>
		/// Gets the list of the serial communication ports of the computer.
		/// </summary>
		/// <returns>List of the serial communnication ports of the computer. Returns an empty list in case of error.</returns>
		public static string[] GetPortList()
		{
			// Without a presence monitor there is nothing to query, so an empty array is returned
			// rather than null.
			if (portPresenceMonitor == null) return new string[] { };

			lock (queryLock)
			{
				portListCache = portPresenceMonitor.GetPortList(virtualPorts);
			}
			// The sort runs outside queryLock, so a concurrent call can replace portListCache in
			// the meantime; each caller sorts and returns its own copy.
			var portList = portListCache.ToList();
			portList.Sort();
			portListCache = portList.ToArray();
			return portListCache;
		}

		/// <summary>
		/// Reduces a display name to a port name the OS accepts. "usb serial port (com4)" becomes
		/// "COM4", and "X (/dev/ttyUSB4)" gives "/dev/ttyUSB4" as written. Input that matches
		/// no pattern is returned unchanged, not upper-cased.
		/// </summary>
		public static string extractPortName(string port)
		{
			var t = port.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Trim();

			if (Regex.Match(t, "^COM[0-9]+$").Success) return t;
      // match:  "USB Serial Port (COM4)"
      if (Regex.Match(t, "^.*[(]COM[0-9]+[)]$").Success)
      {
				var groups = Regex.Match(t, "^.*[(](COM[0-9]+)[)]$").Groups;
				if (groups.Count > 1) return groups[1].ToString();
				return port;
			}
      // match: "USB Serial Port (/dev/ttyUSB4)"
      if (Regex.Match(port.Trim(), "^.*[(]/dev/[^)]*[)]$").Success)
      {
        var groups = Regex.Match(port.Trim(), "^.*[(](/dev/[^)]*)[)]$").Groups;
				if (groups.Count > 1) return groups[1].ToString();
        return port;
      }
      return port;
		}
	}
}
