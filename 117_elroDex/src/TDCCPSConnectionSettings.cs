using System;
using System.Collections.Generic;

namespace elroDex
{
	/// <summary>
	/// Settings of one TDC CPS connection, filled by Main.OnConfigure.
	/// </summary>
	public class TDCCPSConnectionSettings
	{
		/// <summary>
		/// Start of the URL of the operator's web services; each service adds its path and the
		/// user ID the operator gave for it.
		/// </summary>
		public static string ServiceBaseUrl = "https://cps.tdc.dk/";

		public string Username;
		public string Password;
		public Uri LocalEndPoint;
		public string ServiceName;
		public string SmsServiceActivationNumber;
		public int PollingPeriod;
		public string DefaultCorrelator;
		public LinkedList<string> ActiveNotificationCorrelators;
		public string SmsNotificationUserIDHash;
		public string SendSmsUserIDHash;
		public string ReceiveSmsUserIDHash;
	}
}
