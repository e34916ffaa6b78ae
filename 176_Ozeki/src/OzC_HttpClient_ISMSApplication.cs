/*
 * Declares the HTTP client as an SMS application. It has no members of its own, so all sending,
 * receiving and configuration comes from OzC_SMSClient_Http. The attributes set the type's display
 * name, icons, data-contract name and the configuration form's header text.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("HTTP client", ShortName = "HTTP client")]
    [OzA_Icon("HttpClient_TypeIcon.svg", Mini16x16 = "SmartDevices_toolbar.svg")]
    [DataContract(Name = "OzC_HttpClient_ISMSApplication", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "Please configure an HTTP client user for SMS messaging.", GroupBoxWidth = "500px")]
    [OzA_Description(Description = "The HTTP client user passes incoming messages in HTTP 'GET' or 'POST' request to an external webserver. The HTML page returned by the external webserver can contain response SMS messages or any other outgoing SMS messages that will be delivered by Ozeki SMS Gateway.", DescriptionTitle = "Application interfaces", Order = 40)]
    public class OzC_HttpClient_ISMSApplication : OzC_SMSClient_Http, IOzSMSApplication, IOzMonitored
    {
    }
}
