/*
 * Declares the XML shapes of the Parlay X SMS calls for XmlSerializer. These are the namespace
 * constants, the request header, one class per request and response body, the shared data types,
 * and request wrappers that bundle a body with its header, URL and driver instance. Each body
 * class takes its namespace from XmlType, while the message contracts in OzParlayXClient give it
 * its element name, so the two must agree.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Ozeki.Ext.ParlayX.Sources
{
    /// <summary>
    /// The XML namespaces of the Parlay X 2.2 SMS web services (document/literal) the MTN Cameroon
    /// connection talks to.
    /// </summary>
    public static class OzParlayXNamespaces
    {
        /// <summary>
        /// The message contracts take their body namespaces from these constants. Send is the same
        /// string as OzSunriseNamespaces.Send in the Sunrise client.
        /// </summary>
        public const string Header = "http://www.huawei.com.cn/schema/common/v2_1";
        public const string Sms = "http://www.csapi.org/schema/parlayx/sms/v2_2";
        public const string Send = "http://www.csapi.org/schema/parlayx/sms/send/v2_2/local";
        public const string Receive = "http://www.csapi.org/schema/parlayx/sms/receive/v2_2/local";
        public const string NotificationManager = "http://www.csapi.org/schema/parlayx/sms/notification_manager/v2_3/local";
    }

    /// <summary>
    /// The operator's RequestSOAPHeader; fields left null are not written.
    /// </summary>
    [XmlType(Namespace = OzParlayXNamespaces.Header)]
    [XmlRoot("RequestSOAPHeader", Namespace = OzParlayXNamespaces.Header)]
    public class OzRequestSOAPHeader
    {
        [XmlElement("spId")] public string SpID { get; set; }
        [XmlElement("spPassword")] public string SpPassword { get; set; }
        [XmlElement("serviceId")] public string ServiceID { get; set; }
        /// <summary>
        /// TimeStamp is plain text, so whatever format the caller builds is sent unchanged.
        /// </summary>
        [XmlElement("timeStamp")] public string TimeStamp { get; set; }
        [XmlElement("bundleID")] public string BundleID { get; set; }
        [XmlElement("OA")] public string OA { get; set; }
        [XmlElement("FA")] public string FA { get; set; }
        [XmlElement("linkid")] public string LinkID { get; set; }
        [XmlElement("presentid")] public string PresentID { get; set; }
        [XmlElement("oauth_token")] public string OAuthToken { get; set; }
    }

    /// <summary>
    /// A Parlay X SimpleReference: where the operator calls back, under which interface name and
    /// with which correlator.
    /// </summary>
    public abstract class OzSimpleReference
    {
        /// <summary>
        /// The two subclasses below add nothing but a namespace, so the same three fields go out in
        /// the send or the notification manager namespace, depending on which type is used.
        /// </summary>
        [XmlElement("endpoint", DataType = "anyURI")] public string EndPoint { get; set; }
        [XmlElement("interfaceName")] public string InterfaceName { get; set; }
        [XmlElement("correlator")] public string Correlator { get; set; }
    }

    [XmlType(Namespace = OzParlayXNamespaces.Send)]
    public class OzSimpleReferenceSendSms : OzSimpleReference { }

    [XmlType(Namespace = OzParlayXNamespaces.NotificationManager)]
    public class OzSimpleReferenceNotification : OzSimpleReference { }

    [XmlType(AnonymousType = true, Namespace = OzParlayXNamespaces.Send)]
    public class sendSms
    {
        /// <summary>
        /// Each address is written as its own addresses element, with no wrapper around the list.
        /// </summary>
        [XmlElement("addresses", DataType = "anyURI")] public string[] addresses;
        public string senderName;
        public string message;
        /// <summary>
        /// When this is null, XmlSerializer omits the element, so no receipt reference is sent.
        /// </summary>
        public OzSimpleReferenceSendSms receiptRequest;
    }

    [XmlType(AnonymousType = true, Namespace = OzParlayXNamespaces.Send)]
    public class sendSmsResponse
    {
        public string result;
    }

    [XmlType(AnonymousType = true, Namespace = OzParlayXNamespaces.Send)]
    public class getSmsDeliveryStatus
    {
        public string requestIdentifier;
    }

    [XmlType(AnonymousType = true, Namespace = OzParlayXNamespaces.Send)]
    public class getSmsDeliveryStatusResponse
    {
        /// <summary>
        /// With no result elements the array stays null; SendGetSmsDeliveryStatus turns that null
        /// into an empty array.
        /// </summary>
        [XmlElement("result")] public OzDeliveryInformation[] result;
    }

    [XmlType(AnonymousType = true, Namespace = OzParlayXNamespaces.Receive)]
    public class getReceivedSms
    {
        public string registrationIdentifier;
    }

    [XmlType(AnonymousType = true, Namespace = OzParlayXNamespaces.Receive)]
    public class getReceivedSmsResponse
    {
        [XmlElement("result")] public OzSmsMessage[] result;
    }

    /// <summary>
    /// A message the operator holds for the service (getReceivedSms).
    /// </summary>
    [XmlType(Namespace = OzParlayXNamespaces.Sms)]
    public class OzSmsMessage
    {
        /// <summary>
        /// The unqualified form writes and reads these child elements without a namespace, unlike
        /// the namespaced elements around them.
        /// </summary>
        [XmlElement("message", Form = XmlSchemaForm.Unqualified)] public string Message { get; set; }
        [XmlElement("senderAddress", Form = XmlSchemaForm.Unqualified, DataType = "anyURI")] public string SenderAddress { get; set; }
        [XmlElement("smsServiceActivationNumber", Form = XmlSchemaForm.Unqualified, DataType = "anyURI")] public string SmsServiceActivationNumber { get; set; }
        /// <summary>
        /// Not nullable, so a missing dateTime element leaves DateTime.MinValue, and text that is
        /// not an xs:dateTime makes deserialization throw.
        /// </summary>
        [XmlElement("dateTime", Form = XmlSchemaForm.Unqualified)] public DateTime DateTime { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = OzParlayXNamespaces.NotificationManager)]
    public class startSmsNotification
    {
        public OzSimpleReferenceNotification reference;
        [XmlElement(DataType = "anyURI")] public string smsServiceActivationNumber;
        public string criteria;
    }

    [XmlType(AnonymousType = true, Namespace = OzParlayXNamespaces.NotificationManager)]
    public class startSmsNotificationResponse { }

    [XmlType(AnonymousType = true, Namespace = OzParlayXNamespaces.NotificationManager)]
    public class stopSmsNotification
    {
        public string correlator;
    }

    [XmlType(AnonymousType = true, Namespace = OzParlayXNamespaces.NotificationManager)]
    public class stopSmsNotificationResponse { }

    /// <summary>
    /// The Parlay X delivery states.
    /// </summary>
    [XmlType(Namespace = OzParlayXNamespaces.Sms)]
    public enum OzDeliveryStatus
    {
        /// <summary>
        /// XmlSerializer writes and reads these values by name, so their order only sets the
        /// numeric values. A status text not listed here makes the deserialization of the whole
        /// response throw InvalidOperationException.
        /// </summary>
        DeliveredToNetwork,
        DeliveryUncertain,
        DeliveryImpossible,
        MessageWaiting,
        DeliveredToTerminal,
        DeliveryNotificationNotSupported
    }

    /// <summary>
    /// One call of a service: the SOAP header, the body, the service URL and the connection that
    /// makes it.
    /// </summary>
    public abstract class OzParlayXRequest<TBody>
    {
        /// <summary>
        /// The call classes pass Header on to the message contract as it stands, without filling or
        /// checking it.
        /// </summary>
        public OzRequestSOAPHeader Header { get; set; }
        public TBody Body { get; set; }
        public string Url { get; set; }
        public OzC_DriverMtnCameroon MainInstance { get; set; }
    }

    /// <summary>
    /// There is one closed request type per body, so each Impl method takes only its matching
    /// request.
    /// </summary>
    public class sendSmsRequest : OzParlayXRequest<sendSms> { }
    public class getSmsDeliveryStatusRequest : OzParlayXRequest<getSmsDeliveryStatus> { }
    public class getReceivedSmsRequest : OzParlayXRequest<getReceivedSms> { }
    public class startSmsNotificationRequest : OzParlayXRequest<startSmsNotification> { }
    public class stopSmsNotificationRequest : OzParlayXRequest<stopSmsNotification> { }

    /// <summary>
    /// The messages the operator held (getReceivedSms).
    /// </summary>
    public class OzGetReceivedSmsResult
    {
        /// <summary>
        /// SendGetReceivedSms always fills this, with an empty array when nothing is held.
        /// </summary>
        public OzSmsMessage[] SmsMessages { get; set; }
    }
}
