/*
 * Settings for an HTTP SMS client connection, which wrap a nested HTTP settings object and a
 * segmentation settings object. The list description and the telephone number are forwarded to the
 * nested HTTP settings instead of being stored here.
 */
using Ozeki;
using Ozeki.Gui.Common.WinForms.Controls.GridPropertyControl;
using Ozeki.Libs.WinForms.Events;
using Ozeki.Common;
using Ozeki.Libs.Rest;
using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// Configuration parameters for Ozeki.Ext.SMS.OzC_SMSClient_Http.
	/// </summary>
	[OzA_NiceTypeName("Http client config")]
	[OzA_FormHeader(
		DescriptionLabel = "Please enter the Http SMS client settings.")]
	[DataContract(Name = "OzConf_C_SMSClient_Http", Namespace = "Ozeki")]
	public class OzConf_C_SMSClient_Http : OzConf_C_SMSClient
	{
        [OzA_List("Description")]
        public override string Description
        {
            get
            {
                return "http://" + HttpSMSConfig.URL_Forward_Text_Gsm7;
            }
        }

        /// <summary>
        /// HTTP connection configuration
        /// </summary>
        [DataMember]
        [OzA_Form("HttpClientConfig")]
        public OzConf_P_HttpSMS HttpSMSConfig { get; set; }

        /// <summary>
        /// Message segmentation configuration (used when message too long)
        /// </summary>
        [DataMember]
        [OzA_Form("SegmentationConfig",
            TabPage = "Advanced")]
        public OzConf_P_SAR SegmentationConfig { get; set; }

        /// <summary>
        /// The number is stored in HttpSMSConfig.PhoneNumber, which is serialized there; this
        /// property only forwards to it.
        /// </summary>
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("TelephoneNumber",
        Label = "Telephone number",
        TabPage = "General",
        GroupBox = "Telephone number",
        Description = "Specify the telephone number of this connection.",
        Popup = "Please enter the sender address associated with this HTTP client connection. This is a telephone number or an alphanumeric address. It is often referred to as Sender ID number or Sender address. The sender address is provided by your service provider. If you don't have this address you can try to enter your mobile phone number in International format. e.g. in the UK, you could put +447700900123")]
        public override string TelephoneNumber
        {
            get
            {
                // An empty string is returned while the nested settings are null.
                if (HttpSMSConfig != null)
                {
                    return HttpSMSConfig.PhoneNumber;
                }

                return "";
            }
            set
            {
                // A value set while the nested settings are null is discarded.
                if (HttpSMSConfig != null)
                {
                    HttpSMSConfig.PhoneNumber = value;
                }
            }
        }

        /// <summary>
        /// Builds both nested objects up front so the forwarding properties have something to read
        /// from, and turns on communication logging in the HTTP settings.
        /// </summary>
        public OzConf_C_SMSClient_Http()
		{
			HttpSMSConfig = new OzConf_P_HttpSMS();
			HttpSMSConfig.CanLogCommunication = true;
			SegmentationConfig = new OzConf_P_SAR();
			Overridable = false;
		}

	}
}
