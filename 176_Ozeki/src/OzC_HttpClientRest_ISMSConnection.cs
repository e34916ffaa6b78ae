/*
 * Declares an HTTP REST SMS client connection that takes all its behaviour from
 * OzC_SMSClient_HttpRest and only adds the IOzSMSNetConnection and IOzMonitored interfaces.
 */
namespace Ozeki
{
	/// <summary>
	/// The attributes supply the display name, icons, form text and the data-contract name used to
	/// serialize this type. Renaming that contract name stops earlier serialized instances from
	/// matching.
	/// </summary>
	[OzA_NiceTypeName("HTTP REST client", ShortName = "HTTP REST client")]
	[OzA_Icon("HttpClient_TypeIcon.svg", Mini16x16 = "SmartDevices_toolbar.svg")]
	[OzA_FormHeader(DescriptionLabel = "Please configure an HTTP REST client user for SMS messaging.")]
	[OzA_Description(Description = "The HTTP REST client protocol can be used to send SMS messages over the Internet using a Short Message Service Center (SMSC) API. For each outgoing message an HTTP POST request is used with configurable content type. The JSON response returned by the HTTP server can be used to check if the SMS sending was successful. Text and binary SMS message types are supported.", DescriptionTitle = "IP SMS connections (SMS)", Order = 5)]
	[System.Runtime.Serialization.DataContract(Name = "OzC_HttpClientRest_ISMSConnection", Namespace = "Ozeki")]
	internal class OzC_HttpClientRest_ISMSConnection : OzC_SMSClient_HttpRest, IOzSMSNetConnection, IOzMonitored
	{
	}
}
