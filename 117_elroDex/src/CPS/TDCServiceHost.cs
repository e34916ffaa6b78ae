using System;
using System.ServiceModel;

namespace elroDex.CPS
{
	/// <summary>
	/// Serves the SmsNotification port of one local endpoint (base address plus service name).
	/// </summary>
	public class TDCServiceHost : ServiceHost
	{
		public SmsNotificationService Service { get; private set; }

		public TDCServiceHost(SmsNotificationService service, Uri localEndPoint, string serviceName)
			: base(service, localEndPoint)
		{
			Service = service;
			AddServiceEndpoint(typeof(ISmsNotification), new BasicHttpBinding(), serviceName);
		}
	}
}
