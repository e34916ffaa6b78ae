/*
 * Protocol settings for ClickSend. Only the API username and key are serialized and shown on the
 * form, and both must be non-empty. Every other HTTP REST SMS setting is overridden as a hidden
 * property. Most of these return fixed values and have empty setters, so values written by the
 * form or by loading are dropped. The credentials reach the request through the basic-auth
 * getters, and the response is checked against the fixed status field path.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel;
using Ozeki.Common;

namespace Ozeki
{
	[DataContract(Name = "OzConf_P_ClickSend", Namespace = nameof(Ozeki))]
	internal class OzConf_P_ClickSend : OzConf_P_HttpRestSMS
	{
		public OzConf_P_ClickSend() : base("ClickSend client") { }

		/// <summary>
		/// Shared by both credential fields so that they appear in the same group box.
		/// </summary>
		private const string GROUP_API_CREDENTIALS = "API credentials";

		#region Serialized propertiess

		[DataMember]
		[OzA_Validator(typeof(OzValidator_NotEmpty))]
		[OzA_Form("ApiUsername", Label = "API username", Description = "Please provide your ClickSend credentials.", TabPage = "General", GroupBox = GROUP_API_CREDENTIALS)]
		public string ApiUsername { get; set; }

		[DataMember]
		[OzA_Validator(typeof(OzValidator_NotEmpty))]
		[OzA_Form("ApiKey", Label = "API key", TabPage = "General", GroupBox = GROUP_API_CREDENTIALS)]
		public string ApiKey { get; set; }

		#endregion

		#region Hidden properties


        /// <summary>
        /// Hidden overrides with an empty setter always return their constant, so nothing can
        /// change the endpoint, format or validation switches.
        /// </summary>
        [OzA_Form("SmsServiceUrl", Visibility = OzVisibility.Hidden)]
        public override string SmsServiceUrl
        {
            get { return "https://rest.clicksend.com/v3/sms/send"; }
            set { }
        }


        [OzA_Form("DataFormat", Visibility = OzVisibility.Hidden)]
        public override OzHttpContentType DataFormat
        {
            get { return OzHttpContentType.Json; }
            set { }
        }


        [OzA_Form("DataFields", Visibility = OzVisibility.Hidden)]
		public override Dictionary<string, string> DataFields { get; set; }


        /// <summary>
        /// Fixed JSON body holding one message object; the $-prefixed tokens are emitted verbatim,
        /// and nothing in this class fills them in.
        /// </summary>
        [OzA_Form("CustomPostData", Visibility = OzVisibility.Hidden)]
        public override string CustomPostData
        {
            get
            {
                return 
                    "{" +
                    "\r\n  \"messages\": [" +
                    "\r\n    {" +
                    "\r\n      \"body\": \"$messagedata\"," +
                    "\r\n      \"to\": \"$recipient\"," +
                    "\r\n      \"from\": \"$originator\"" +
                    "\r\n    }" +
                    "\r\n  ]" +
                    "\r\n}";
            }
            set { }
        }


        [OzA_Form("HttpBasicAuthUsername", Visibility = OzVisibility.Hidden)]
		public override string HttpBasicAuthUsername
		{
			// While ApiUsername is null, the literal text {ApiUsername} is returned instead of
			// null; the password getter below does the same with {ApiKey}.
			get { return ApiUsername ?? "{ApiUsername}"; }
			set { }
		}


        [OzA_Form("HttpBasicAuthPassword", Visibility = OzVisibility.Hidden)]
		public override string HttpBasicAuthPassword
		{
			get { return ApiKey ?? "{ApiKey}"; }
			set { }
		}


		[OzA_Form("HttpHeaders", Visibility = OzVisibility.Hidden)]
		public override Dictionary<string, string> HttpHeaders { get; set; }


        [OzA_Form("SubmitReferenceFieldName", Visibility = OzVisibility.Hidden)]
		public override string SubmitReferenceFieldName
		{
			get { return "data.messages[0].message_id"; }
			set { }
		}


        /// <summary>
        /// Disabled here; OzP_ClickSend reads IsSuccessResponseStatusCode itself and turns a failed
        /// status into an exception built from the response body.
        /// </summary>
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
        /// Built lazily on the first read and kept; it is not serialized, and the setter ignores
        /// assignments, so it always holds the single pair data.messages[0].status = SUCCESS.
        /// </summary>
        private Dictionary<string, string> _responseFields;
        [OzA_Form("ResponseFields", Visibility = OzVisibility.Hidden)]
		public override Dictionary<string, string> ResponseFields
		{
			get
			{
				if(_responseFields == null)
				{
					_responseFields = new Dictionary<string, string>(1);
					_responseFields.Add("data.messages[0].status", "SUCCESS");
				}
				return _responseFields;
			}
			set { }
		}

		#endregion

		/// <summary>
		/// Defaults are applied only to newly created configs, so loaded configs keep their stored
		/// timeout, HTTPS and proxy settings.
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

		/// <summary>
		/// Same text as the name passed to the base constructor.
		/// </summary>
		public string Name => "ClickSend client";



	}
}
