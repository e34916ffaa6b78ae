using System;
using System.ServiceModel;

namespace ozDrvMtnCameroon
{
	/// <summary>
	/// Serves one notification port (contract and its single implementation object) over SOAP on
	/// the URL set by SetBaseAddress, so the SMSC can push messages and reports to the driver.
	/// </summary>
	public class OzWebServiceHost
	{
		private readonly Type _contract;
		private readonly object _implementation;
		private readonly Main _main;
		private Uri _baseAddress;
		private ServiceHost _host;

		public OzWebServiceHost(Type contract, object implementation, Main main)
		{
			_contract = contract;
			_implementation = implementation;
			_main = main;
		}

		/// <summary>
		/// An empty URL leaves the port unserved.
		/// </summary>
		public void SetBaseAddress(string url)
		{
			_baseAddress = string.IsNullOrEmpty(url) ? null : new Uri(url);
		}

		public void Start()
		{
			if (_baseAddress == null || _host != null)
				return;
			try
			{
				_host = new ServiceHost(_implementation, _baseAddress);
				_host.AddServiceEndpoint(_contract, new BasicHttpBinding(), "");
				_host.Open();
				_main.Logger.Report(OzMtnError.OZDRVMTN_INFO_SERVICEHOSTSTARTED, "MSG", _baseAddress.ToString());
			}
			catch (Exception ex)
			{
				_main.Logger.Report(OzMtnError.OZDRVMTN_ERROR_ERRORSTARTINGSERVICEHOST, "MSG", ex.Message);
				if (_host != null)
					_host.Abort();
				_host = null;
			}
		}

		public void Stop()
		{
			if (_host == null)
				return;
			try
			{
				_host.Close();
				_main.Logger.Report(OzMtnError.OZDRVMTN_INFO_SERVICEHOSTSTOPPED);
			}
			catch (Exception ex)
			{
				_main.Logger.Report(OzMtnError.OZDRVMTN_ERROR_ERRORSTOPPINGSERVICEHOST, "MSG", ex.Message);
				_host.Abort();
			}
			_host = null;
		}
	}
}
