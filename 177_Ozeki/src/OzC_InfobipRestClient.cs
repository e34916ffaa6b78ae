/*
 * Sends SMS through Infobip. A default OzConf_C_InfobipRestClient is created, and each connect
 * builds a fresh stack with one OzP_Infobip layer configured from the config's HttpRestSMSConfig.
 * ID and LogSource are copied onto the stack, events are subscribed, and only then does the stack
 * connect.
 */
using Ozeki.Common;

namespace Ozeki
{
	[OzA_NiceTypeName("Infobip client", ShortName = "Infobip client")]
	[OzA_Icon("TypeIcon_Infobip.svg")]
	[System.Runtime.Serialization.DataContract(Name = "OzC_InfobipRestClient", Namespace = nameof(Ozeki))]
	[OzA_FormHeader(DescriptionLabel = "Please enter your API credentials of your Infobip account to start sending messages.")]
	[OzA_Description(Order = 110000, Description = "The Infobip client allows you to send text messages (SMS) using Infobit SMS API.", DescriptionTitle = "IP SMS connections, service provider specific (SMS)")]
	internal class OzC_InfobipRestClient : OzC_SMSClientProviderRest
	{
		/// <summary>
		/// Throws InvalidCastException whenever Config is not an OzConf_C_InfobipRestClient.
		/// </summary>
		public OzConf_C_InfobipRestClient Conf_C_InfobipRestClient => (OzConf_C_InfobipRestClient)Config;


		protected override void CreateDefaultConfig()
		{
			//Default config
			Config = new OzConf_C_InfobipRestClient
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
			// Any previous stack is discarded here, so each connection gets its own stack
			// instance.
			ProtocolStack = new OzProtocolStack();
			ProtocolStack.Push(typeof(OzP_Infobip), Conf_C_InfobipRestClient.HttpRestSMSConfig);

			// Set ID and LogSource of protocol stack.
			ProtocolStack.ID = ID;
			ProtocolStack.LogSource = LogSource;

			//Attach events
			subscribeEvents();
		}
	}
}
