using System;
using System.Collections.Generic;

namespace elroDex.CPS
{
	/// <summary>
	/// Keeps one open notification host per local endpoint for all TDC connections of the
	/// process, so connections configured with the same endpoint share it.
	/// </summary>
	public class TDCServiceHostManager
	{
		private static TDCServiceHostManager _instance;
		private static readonly object _sync = new object();

		private readonly Dictionary<string, TDCServiceHost> _hosts = new Dictionary<string, TDCServiceHost>();
		private readonly ozError _error;

		private TDCServiceHostManager(ozError error)
		{
			_error = error;
		}

		/// <summary>
		/// The manager of the process; the first caller's error log reports host events.
		/// </summary>
		public static TDCServiceHostManager CreateInstance(string exeDir, ozError error)
		{
			lock (_sync)
				return _instance ?? (_instance = new TDCServiceHostManager(error));
		}

		/// <summary>
		/// Opens the host of the endpoint if it is not open yet and routes the notifications of
		/// the connection to it.
		/// </summary>
		public TDCServiceHost AddServiceHost(Main connection, Uri localEndPoint, string serviceName)
		{
			string key = localEndPoint.AbsoluteUri + serviceName;
			lock (_hosts)
			{
				TDCServiceHost host;
				if (!_hosts.TryGetValue(key, out host) || host.State != System.ServiceModel.CommunicationState.Opened)
				{
					host = new TDCServiceHost(new SmsNotificationService(), localEndPoint, serviceName);
					host.Open();
					_hosts[key] = host;
					if (_error != null)
						_error.Report(4614, "Notification web service listens on " + key + ".");
				}
				host.Service.Attach(connection);
				return host;
			}
		}

		/// <summary>
		/// Stops routing to the connection; the host is closed when no connection uses it.
		/// </summary>
		public void RemoveServiceHost(Main connection, Uri localEndPoint, string serviceName)
		{
			string key = localEndPoint.AbsoluteUri + serviceName;
			lock (_hosts)
			{
				TDCServiceHost host;
				if (!_hosts.TryGetValue(key, out host))
					return;
				host.Service.Detach(connection);
				if (host.Service.ConnectionCount > 0)
					return;
				_hosts.Remove(key);
				try
				{
					if (host.State == System.ServiceModel.CommunicationState.Opened)
						host.Close();
				}
				catch (Exception)
				{
					host.Abort();
				}
			}
		}
	}
}
