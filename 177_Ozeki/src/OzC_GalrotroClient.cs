/*
 * Defines the settings and runtime behavior of an SMS client that sends through an HTTP provider
 * and, when CreateListener is on, also receives callbacks through a shared request filter. On
 * connect the client registers with that filter, builds a protocol stack with the provider layer
 * followed by a segmentation layer, copies connection-level values into the layer configs, then
 * connects the stack. Incoming form data reaches ProcessRequest, which forwards it to the provider
 * layer kept in _protocol. Disconnect runs the same steps in reverse: unregister, unsubscribe
 * events, disconnect and dispose the stack.
 */
using System;
using Ozeki.Common;
using Ozeki.Libs;

namespace Ozeki
{
	[OzA_NiceTypeName("Galrotro client config")]
	[OzA_FormHeader(DescriptionLabel = "Please enter the Galrotro client settings.")]
	[global::System.Runtime.Serialization.DataContract(Name = "OzConf_C_GalrotroClient", Namespace = "Ozeki")]
	class OzConf_C_GalrotroClient : OzConf_C_SMSClient
	{
		[global::System.Runtime.Serialization.DataMember(IsRequired = false, EmitDefaultValue = true)]
		[OzA_Form()]
		public OzConf_P_Galrotro GalrotroConfig { get; set; }

		[global::System.Runtime.Serialization.DataMember(IsRequired = false, EmitDefaultValue = true)]
		[OzA_Form()]
		public virtual OzConf_P_SAR SegmentationConfig { get; set; }

		/// <summary>
		/// Defaults to true in CreateDefaultConfig; at connect it decides both filter registration
		/// and whether the provider config asks for delivery reports.
		/// </summary>
		[global::System.Runtime.Serialization.DataMember(IsRequired = false, EmitDefaultValue = true)]
		[OzA_Form("CreateListener",
			Label = "",
			LabelPosition = OzA.LabelPosition.After,
			Description = "To receive incoming messages and delivery reports, a listener should be created to which a published callback URL is exposed.",
			After = "<B>Enable receive feature</b>",
			TabPage = "General", GroupBox = "Receive")]
		public bool CreateListener { get; set; }

		/// <summary>
		/// Has no DataMember attribute and only a getter, so it is never serialized; it always
		/// shows the same fixed template on the form rather than an address built from the running
		/// server.
		/// </summary>
		[OzA_Form("PublishedUrl", Label = "Published callback URL",
			LabelPosition = OzA.LabelPosition.After, Type = typeof(OzGPC_Label),
			TabPage = "General", GroupBox = "Receive")]
		public string PublishedUrl
		{
			get { return "https://[public-ip]:[port]/galrotro/[connection-name]"; }
		}
	}

	/// <summary>
	/// Class for the Galrotro client for SMS
	/// </summary>
	[OzA_NiceTypeName("Galrotro Hungary client", ShortName = "Galrotro")]
	[OzA_Icon("TypeIcon_Galrotro.svg")]
	[global::System.Runtime.Serialization.DataContract(Name = "OzC_GalrotroClient", Namespace = "Ozeki")]
	[OzA_FormHeader(DescriptionLabel = "Please enter the username and password provided by Galrotro to start sending messages.")]
	[OzA_Description( DescriptionTitle = "IP SMS connections, service provider specific (SMS)",
		Description = "The Galrotro Hungary client allows you to send and receive SMS messages using the Galrotro HTTP SMS interface.",
		Order = 110000)]
	class OzC_GalrotroClient : OzC_SMSClientProvider
	{
		/// <summary>
		/// Set only by createProtocolStack; ProcessRequest and LogHttpTraffic check it for null, so
		/// a callback that arrives before the first connect gets an error response instead of an
		/// exception.
		/// </summary>
		private OzP_Galrotro _protocol;

		public OzConf_C_GalrotroClient Conf_C_GalrotroClient
		{
			get
			{
				// The cast throws if Config holds any other config type; CreateDefaultConfig
				// stores an OzConf_C_GalrotroClient.
				return (OzConf_C_GalrotroClient)Config;
			}
		}

		protected override void CreateDefaultConfig()
		{
			var conf = new OzConf_C_GalrotroClient();
			conf.TelephoneNumber = "+0000000";
			conf.CreateListener = true;
			conf.GalrotroConfig = new OzConf_P_Galrotro();
			conf.SegmentationConfig = new OzConf_P_SAR();
			Config = conf;
		}

		public override OzConnectionMode ConnectionMode
		{
			get { return OzConnectionMode.NetworkToDevice;  }
		}

		/// <summary>
		/// This device supports delivery reports
		/// </summary>
		/// <returns>OzDeliveryReportMethod.ReportOnly</returns>
		public override OzDeliveryReportMethod IsDeliveryReportRequested()
		{
			return OzDeliveryReportMethod.ReportOnly;
		}

		protected override void PerformConnect2()
		{
			// Registration happens before the stack is built, so a callback can reach this client
			// while _protocol is still null; ProcessRequest answers that case with an error
			// response.
			if (Conf_C_GalrotroClient.CreateListener)
			{
				registerClientInRequestFilter();
			}
			createProtocolStack();
			// Both values are written after the stack is built and before Connect. Tying
			// RequestDeliveryReport to CreateListener means that with receiving off, no delivery
			// reports are requested.
			Conf_C_GalrotroClient.SegmentationConfig.ID = ID;
			Conf_C_GalrotroClient.GalrotroConfig.RequestDeliveryReport = Conf_C_GalrotroClient.CreateListener;
			ProtocolStack.Connect();
		}

		private void createProtocolStack()
		{
			this.ProtocolStack = new OzProtocolStack();
			// The provider layer is pushed first and kept in _protocol for inbound requests;
			// OzP_SAR is pushed after it.
			_protocol = (OzP_Galrotro) ProtocolStack.Push(typeof(OzP_Galrotro), Conf_C_GalrotroClient.GalrotroConfig);
			ProtocolStack.Push(typeof(OzP_SAR),Conf_C_GalrotroClient.SegmentationConfig);
			this.ProtocolStack.ID = ID;
			this.ProtocolStack.LogSource = base.LogSource;
			// Event subscription comes last, once ProtocolStack points at the new stack.
			base.subscribeEvents();
		}

		protected override void PerformDisconnect()
		{
			if (Conf_C_GalrotroClient.CreateListener)
			{
				unregisterClientInRequestFilter();
			}
			disposeProtocolStack();
		}
		
		private void disposeProtocolStack()
		{
			// Returns early when no stack exists, so a disconnect without a prior connect, or a
			// second disconnect, does nothing here.
			if (ProtocolStack == null) return;
			// Events are unsubscribed before Disconnect and Dispose, the reverse of the order in
			// createProtocolStack.
			base.unsubscribeEvents();
			this.ProtocolStack.Disconnect();
			this.ProtocolStack.Dispose();
			this.ProtocolStack = null;
		}

		#region Request filter handling

		private void registerClientInRequestFilter()
		{
			// A registration failure is only logged; the connect continues and the stack is still
			// built.
			if (!OzHttpRequestFilter_Galrotro.Instance.RegisterClient(this))
			{
				OzLogger.Log(LogSource, LogLevel.Error, "Failed to register client in request filter.");
			}
			else
			{
				OzLogger.Log(LogSource, LogLevel.Information, "Client registered in request filter.");
			}
		}

		private void unregisterClientInRequestFilter()
		{
			// A failed unregistration returns silently; only success is logged.
			if (!OzHttpRequestFilter_Galrotro.Instance.UnregisterClient(this))
			{
				return;
			}

			OzLogger.Log(LogSource, LogLevel.Information, "Client unregistered from request filter.");
		}

		#endregion

		/// <summary>
		/// Returns the text the provider layer builds as the callback response, or an error
		/// response with code 1 while no stack has been created.
		/// </summary>
		public string ProcessRequest(System.Collections.Generic.Dictionary<string, string> data)
		{
			if (_protocol == null)
			{
				OzLogger.Log(LogSource, LogLevel.Warning, "Cannot process Galrotro request. Protocol is not initialized.");
				return OzP_Galrotro.GetErrorResponse(1, "Protocol is not initialized.");
			}
			return _protocol.ProcessRequest(data);
		}

		/// <summary>
		/// Without a protocol layer the traffic is still logged, at warning level, directly under
		/// this client's log source.
		/// </summary>
		public void LogHttpTraffic(string prefix, string data)
		{
			if (_protocol == null)
			{
				OzLogger.Log(LogSource, LogLevel.Warning, prefix, data, false, false);
				return;
			}
			_protocol.LogHttpTraffic(prefix, data);
		}
	}
}
