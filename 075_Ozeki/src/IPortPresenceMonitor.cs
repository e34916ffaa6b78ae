using System;
using System.Collections.Generic;

namespace Ozeki
{
	/// <summary>
	/// Watches the system's serial ports (a WMI watcher on Windows, a /dev poll on Linux) and
	/// signals when the list changes; the port list merges the system's ports with the virtual ones.
	/// </summary>
	public interface IPortPresenceMonitor
	{
		event EventHandler<EventArgs> OnPortListChanged;

		void Start();

		void Stop();

		string[] GetPortList(List<string> virtualPorts);
	}
}
