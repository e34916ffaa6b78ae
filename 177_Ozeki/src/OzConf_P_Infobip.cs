/*
 * Protocol settings for Infobip. The API key and base URL are the serialized, required fields. The
 * base URL is joined with a fixed path to form the send endpoint. The key becomes an
 * "App"-prefixed Authorization header, which is cached and rebuilt after the key changes. The
 * request body is described by a lazily built map of three data fields instead of a fixed
 * template. Other settings are hidden, and most have fixed values.
 */
using Ozeki.Common;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ozeki
{
	[DataContract(Name = "OzConf_P_Infobip", Namespace = nameof(Ozeki))]
	internal class OzConf_P_Infobip : OzConf_P_HttpRestSMS
	{
		public OzConf_P_Infobip() : base("Infobip client") { }

		private const string GROUP_API_CREDENTIALS = "API credentials";

		#region Serialized propertiess
		/// <summary>
		/// The setter flags the cached headers so that a new key reaches the next request.
		/// </summary>
		private string _apiKey;
		[DataMember]
		[OzA_Validator(typeof(OzValidator_NotEmpty))]
		[OzA_Form("ApiKey", Label = "API key", Description = "Please provide your Infobip credentials.", TabPage = "General", GroupBox = GROUP_API_CREDENTIALS)]
		public string ApiKey
		{
			get { return _apiKey; }
			set
			{
				_isHttpHeadersDirty = true;
				_apiKey = value;
			}
		}

		/// <summary>
		/// Required; it is the prefix of SmsServiceUrl.
		/// </summary>
		[DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("BaseUrl", Label = "Base URL", TabPage = "General", GroupBox = GROUP_API_CREDENTIALS)]
        public string BaseUrl { get; set; }

        #endregion

        #region Hidden properties

		private Dictionary<string, string> _dataFields;

		[OzA_Form("SmsServiceUrl", Visibility = OzVisibility.Hidden)]
		public override string SmsServiceUrl
		{
			// Example: a BaseUrl of "X" gives "X/sms/1/text/single", while a null BaseUrl gives
			// "{BaseUrl}/sms/1/text/single".
			get { return (BaseUrl ?? "{BaseUrl}")+"/sms/1/text/single"; }
			set { }
		}


		[OzA_Form("DataFormat", Visibility = OzVisibility.Hidden)]
		public override OzHttpContentType DataFormat
		{
			get { return OzHttpContentType.Json; }
			set { }
		}


		[OzA_Form("DataFields", Visibility = OzVisibility.Hidden)]
		public override Dictionary<string, string> DataFields
		{
			get
			{
				// Built once and cached; from, to and text map to the keywords for originator,
				// recipient and message data, and the setter ignores assignments.
				if(_dataFields == null)
				{
					_dataFields = new Dictionary<string, string>(3);
					_dataFields.Add("from", OzDataField.EnumToKeyword(OzDataFieldEnum.Originator));
					_dataFields.Add("to", OzDataField.EnumToKeyword(OzDataFieldEnum.Recipient));
					_dataFields.Add("text", OzDataField.EnumToKeyword(OzDataFieldEnum.MessageData));
				}
				return _dataFields;
			}
			set { }
		}


		/// <summary>
		/// An auto-property, so it holds whatever is assigned; the body comes from DataFields
		/// rather than a template here.
		/// </summary>
		[OzA_Form("CustomPostData", Visibility = OzVisibility.Hidden)]
		public override string CustomPostData { get; set; }

		[OzA_Form("HttpBasicAuthUsername", Visibility = OzVisibility.Hidden)]
		public override string HttpBasicAuthUsername { get; set; }


		[OzA_Form("HttpBasicAuthPassword", Visibility = OzVisibility.Hidden)]
		public override string HttpBasicAuthPassword { get; set; }

		private bool _isHttpHeadersDirty = false;
		private Dictionary<string, string> _httpHeaderFields;

		[OzA_Form("HttpHeaders", Visibility = OzVisibility.Hidden)]
		public override Dictionary<string, string> HttpHeaders
		{
			get
			{
				// Rebuilt only when it is missing or after ApiKey changed, then cached until the
				// next change.
				if(_httpHeaderFields == null || _isHttpHeadersDirty)
				{
					_httpHeaderFields = new Dictionary<string, string>(1);
					// Example: ApiKey "abc" yields Authorization: App abc, and a null key yields
					// App {ApiKey}.
					_httpHeaderFields.Add("Authorization", "App " + (ApiKey ?? "{ApiKey}"));
					_isHttpHeadersDirty = false;
				}

				return _httpHeaderFields;
			}
			set { }
		}


		[OzA_Form("SubmitReferenceFieldName", Visibility = OzVisibility.Hidden)]
		public override string SubmitReferenceFieldName
		{
			get { return "messages[0].messageId"; }
			set { }
		}


		[OzA_Form("StatusCodeValidationEnabled", Visibility = OzVisibility.Hidden)]
		public override bool StatusCodeValidationEnabled
		{
			get { return false; }
			set { }
		}


		[OzA_Form("ResponseFieldValidationEnabled", Visibility = OzVisibility.Hidden)]
		public override bool ResponseFieldValidationEnabled
		{
			get { return true; }
			set { }
		}


		/// <summary>
		/// Left as a plain auto-property with no default pairs; the response body is checked in
		/// OzP_Infobip.
		/// </summary>
		[OzA_Form("ResponseFields", Visibility = OzVisibility.Hidden)]
		public override Dictionary<string, string> ResponseFields { get; set;}


		[OzA_Form("PhoneNumberManagementOriginator", Visibility = OzVisibility.Hidden)]
		public override OzPhoneNumberManagement PhoneNumberManagementOriginator
		{
			get => OzPhoneNumberManagement.KeepOriginalAddress;
			set { }
		}


		[OzA_Form("PhoneNumberManagementRecipient", Visibility = OzVisibility.Hidden)]
		public override OzPhoneNumberManagement PhoneNumberManagementRecipient
		{
			get => OzPhoneNumberManagement.KeepOriginalAddress;
			set { }
		}

		public string Name => "Infobip client";
		
		#endregion

		/// <summary>
		/// Only new configs get these defaults; a loaded config keeps its saved phone number,
		/// timeout, HTTPS and proxy values.
		/// </summary>
		protected override void InitLoadedOrCreated2(OzCreateAction createAction)
		{
			//Load default only.
			if (createAction == OzCreateAction.Created) 
			{
				PhoneNumber = "";
				RequestTimeoutInSec = 10;
				HttpsClient = new OzConf_HttpsClient();
				Proxy = new OzConf_Proxy();
			}
		}
	}
}
