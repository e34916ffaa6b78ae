using System.Collections.Generic;
using Ozeki;

namespace Ozeki
{
	/// <summary>
	/// Helper class to simplify creating logviewers for serial ports.
	/// </summary>
	public static class DeviceLogs
	{
		/// <summary>
		/// Shared by all callers for the life of the process.
		/// </summary>
		static readonly Dictionary<string, OzGPC> LogViewMap = new Dictionary<string, OzGPC>();

		/// <summary>
		/// Gets a logview for a port by its name, creating a new instance if needed
		/// </summary>
		/// <param name="title">Title of the logview list header</param>
		/// <param name="portName">The port's name in the port manager</param>
		/// <returns>GPC representing the logs about the port.</returns>
		public static OzGPC GetLogViewByPortName(string title, string portName)
		{
			return GetLogView(title, portName);
		}

		/// <summary>
		/// Gets a logview by its OzC instance, creating a new instance if neccesary
		/// </summary>
		/// <param name="title">Title of the logview list header</param>
		/// <param name="device">Which device to log</param>
		/// <returns>GPC representing the logs about the port.</returns>
		public static OzGPC GetLogViewByDevice(string title, OzC device)
		{
			// The device must not be null. Its ID is used as the log source name.
			return GetLogView(title, device.ID);
		}

		/// <summary>
		/// Always returns a new label with a fixed message. Both title and logSourceName are
		/// ignored, and LogViewMap is not used.
		/// </summary>
		private static OzGPC GetLogView(string title, string logSourceName)
        {
			return new OzGPC_Label("A logviewer átalakítása miatt átmenetileg ez a szolgáltatás nem elérhető.");
		}
	}
}
