/*
 * Configures the HTTP REST SMS client. The sender number and service URL live in a nested
 * OzConf_P_HttpRestSMS, which is the only member this class marks for serialization, and
 * TelephoneNumber forwards to it. The constructors create or accept that nested object, switch off
 * per-message sender overriding and turn on communication logging on it.
 */
namespace Ozeki
{
	using global::System.Collections.Generic;

	[OzA_NiceTypeName("HTTP REST client config")]
	[OzA_FormHeader(DescriptionLabel = "Please enter the HTTP REST SMS client settings.")]
	[System.Runtime.Serialization.DataContract(Name = "OzConf_C_SMSClient_HttpRest", Namespace = "Ozeki")]
	public class OzConf_C_SMSClient_HttpRest : OzConf_C_SMSClient
	{
		private const string GROUP_PHONE_NUMBER = "Telephone number";

		[OzA_List("Description")]
		public override string Description
		{
			get
			{
				return "http://" + HttpRestSMSConfig.SmsServiceUrl;
			}
		}

		/// <summary>
		/// Sender ID of this client.
		/// </summary>
		[OzA_Validator(typeof(OzValidator_NotEmpty))]
		[OzA_Form("TelephoneNumber", Label = "Telephone number", Order = 100, TabPage = "General", GroupBox = "Telephone number", Type = typeof(OzGPC_PhoneNumberEditor), Popup = "Please enter the sender address associated with this HTTP client connection. This is a telephone number or an alphanumeric address. It is often referred to as Sender ID number or Sender address. The sender address is provided by your service provider. If you don't have this address you can try to enter your mobile phone number in International format. e.g. in the UK, you could put +447700900123", Description = "Specify the telephone number of this connection.")]
		public override string TelephoneNumber
		{
			get
			{
				// With no nested configuration the getter returns an empty string, which the
				// NotEmpty validator then rejects. The setter discards the value in that case.
				if (HttpRestSMSConfig != null)
				{
					return HttpRestSMSConfig.PhoneNumber;
				}
				return "";
			}
			set
			{
				if (HttpRestSMSConfig != null)
				{
					HttpRestSMSConfig.PhoneNumber = value;
				}
			}
		}

		/// <summary>
		/// Storage stays in the base class; this override only attaches the form attribute.
		/// </summary>
		[OzA_Form("Overridable", Order = 101, TabPage = "General", GroupBox = "Telephone number", Popup = "If you uncheck this the configured phone number will be set as the sender ID in all cases.If this checkbox is checked your users/applicatoins can set a custom sender ID on a per message basis.")]
		public override bool Overridable
		{
			get
			{
				return base.Overridable;
			}
			set
			{
				base.Overridable = value;
			}
		}

		/// <summary>
		/// Configuration for the http client
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[OzA_Form("HttpRestSMSConfig")]
		public OzConf_P_HttpRestSMS HttpRestSMSConfig
		{
			get;
			set;
		}

		/// <summary>
		/// Chains to the other constructor, so HttpRestSMSConfig is set after construction through
		/// either constructor.
		/// </summary>
		public OzConf_C_SMSClient_HttpRest()
			: this(new OzConf_P_HttpRestSMS())
		{
		}

		/// <summary>
		/// config must not be null, because CanLogCommunication is set on it right away.
		/// </summary>
		public OzConf_C_SMSClient_HttpRest(OzConf_P_HttpRestSMS config)
		{
			Overridable = false;
			HttpRestSMSConfig = config;
			HttpRestSMSConfig.CanLogCommunication = true;
		}
	}
}
