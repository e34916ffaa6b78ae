/*
 * Declares the HTTP client as an SMS network connection. It reuses OzC_SMSClient_Http without
 * adding members and is set apart from the application variant only by the interfaces it
 * implements, its contract name and its form texts.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("HTTP client", ShortName = "HTTP client")]
    [OzA_Icon("HttpClient_TypeIcon.svg", Mini16x16 = "SmartDevices_toolbar.svg")]
    [DataContract(Name = "OzC_HttpClient_ISMSConnection", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "Please configure an HTTP client connection for SMS messaging.", GroupBoxWidth = "500px")]
    [OzA_Description(Description = "The HTTP client protocol can be used to connect your PC directly to the Short Message Service Center (SMSC) for sending SMS messages over the Internet. For each outgoing message an HTTP GET or HTTP POST request is used. Text and binary SMS message types are supported", DescriptionTitle = "IP SMS connections (SMS)", Order = 4)]
    public class OzC_HttpClient_ISMSConnection : OzC_SMSClient_Http, IOzSMSNetConnection, IOzMonitored
    {
    }
}
