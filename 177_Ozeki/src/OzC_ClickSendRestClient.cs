/*
 * Connects to the ClickSend SMS service. CreateDefaultConfig supplies the client's config. On each
 * connect, PerformConnect2 builds a new protocol stack with a single OzP_ClickSend layer, fed by
 * the config's HTTP REST SMS settings. The stack takes this client's ID and log source and has its
 * events attached before Connect is called.
 */
using Ozeki.Common;

namespace Ozeki
{
	[OzA_NiceTypeName("ClickSend client", ShortName = "ClickSend client")]
	[OzA_Icon("TypeIcon_ClickSend.svg")]
	[System.Runtime.Serialization.DataContract(Name = "OzC_ClickSendRestClient", Namespace = nameof(Ozeki))]
	[OzA_FormHeader(DescriptionLabel = "Please enter your API credentials of your ClickSend account to start sending messages.")]
	[OzA_Description(Order = 110000, Description = "The ClickSend client allows you to send outgoing SMS messages using ClickSend SMS Gateway service.", DescriptionTitle = "IP SMS connections, service provider specific (SMS)")]
	internal class OzC_ClickSendRestClient : OzC_SMSClientProviderRest
	{
		/// <summary>
		/// Casts the inherited Config on every read, so it throws InvalidCastException if Config
		/// holds any other configuration type.
		/// </summary>
		public OzConf_C_ClickSendRestClient Conf_C_ClickSendRestClient => (OzConf_C_ClickSendRestClient)Config;


		protected override void CreateDefaultConfig()
		{
			//Default config
			Config = new OzConf_C_ClickSendRestClient
			{
				TelephoneNumber = "+0000000"
			};
		}


		protected override void PerformConnect2()
		{
			//Create stack
			createProtocolStack();

			//Connect
			ProtocolStack.Connect();
		}


		private void createProtocolStack()
		{
			// A new stack replaces any earlier one on every connect, so a reconnect always starts
			// from the current settings.
			ProtocolStack = new OzProtocolStack();
			ProtocolStack.Push(typeof(OzP_ClickSend), Conf_C_ClickSendRestClient.HttpRestSMSConfig);

			// Set ID and LogSource of protocol stack.
			ProtocolStack.ID = ID;
			ProtocolStack.LogSource = LogSource;

			//Attach events
			subscribeEvents();
		}
	}
}
