/*
 * Wraps each Parlay X SMS operation in a WCF call. Each Impl method copies the header and body of
 * its request object into an unwrapped message contract. It hands OzParlayXChannel.Call a lambda
 * that makes the call, and Call builds a binding and channel for that one URL and tears them down
 * afterwards. Replies are unwrapped back to their body types, with null answers turned into empty
 * arrays or objects. OzUtilities turns one delivery information entry into a delivery report for
 * the router.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Ozeki.Ext.ParlayX.Sources
{
    // The client half of the Parlay X services on WCF (System.ServiceModel.Http): SOAP 1.1
    // document/literal over HTTP(S), the RequestSOAPHeader as a message header, the operation's
    // element as the body. A SOAP fault arrives as a FaultException carrying the fault string.

    [MessageContract(IsWrapped = false)]
    public class OzSendSmsMessage
    {
        [MessageHeader(Name = "RequestSOAPHeader", Namespace = OzParlayXNamespaces.Header)] public OzRequestSOAPHeader Header;
        /// <summary>
        /// Because the contract is not wrapped, the body element is this member itself. This
        /// sendSms is the Parlay X type of this namespace, not the same-named Sunrise type in
        /// Ozeki.SendSmsService.
        /// </summary>
        [MessageBodyMember(Name = "sendSms", Namespace = OzParlayXNamespaces.Send)] public sendSms Body;
    }

    [MessageContract(IsWrapped = false)]
    public class OzSendSmsResponseMessage
    {
        /// <summary>
        /// Response contracts declare no header member, so any header the operator sends back is
        /// not read into them.
        /// </summary>
        [MessageBodyMember(Name = "sendSmsResponse", Namespace = OzParlayXNamespaces.Send)] public sendSmsResponse Body;
    }

    [MessageContract(IsWrapped = false)]
    public class OzGetSmsDeliveryStatusMessage
    {
        [MessageHeader(Name = "RequestSOAPHeader", Namespace = OzParlayXNamespaces.Header)] public OzRequestSOAPHeader Header;
        [MessageBodyMember(Name = "getSmsDeliveryStatus", Namespace = OzParlayXNamespaces.Send)] public getSmsDeliveryStatus Body;
    }

    [MessageContract(IsWrapped = false)]
    public class OzGetSmsDeliveryStatusResponseMessage
    {
        [MessageBodyMember(Name = "getSmsDeliveryStatusResponse", Namespace = OzParlayXNamespaces.Send)] public getSmsDeliveryStatusResponse Body;
    }

    [MessageContract(IsWrapped = false)]
    public class OzGetReceivedSmsMessage
    {
        [MessageHeader(Name = "RequestSOAPHeader", Namespace = OzParlayXNamespaces.Header)] public OzRequestSOAPHeader Header;
        [MessageBodyMember(Name = "getReceivedSms", Namespace = OzParlayXNamespaces.Receive)] public getReceivedSms Body;
    }

    [MessageContract(IsWrapped = false)]
    public class OzGetReceivedSmsResponseMessage
    {
        [MessageBodyMember(Name = "getReceivedSmsResponse", Namespace = OzParlayXNamespaces.Receive)] public getReceivedSmsResponse Body;
    }

    [MessageContract(IsWrapped = false)]
    public class OzStartSmsNotificationMessage
    {
        [MessageHeader(Name = "RequestSOAPHeader", Namespace = OzParlayXNamespaces.Header)] public OzRequestSOAPHeader Header;
        [MessageBodyMember(Name = "startSmsNotification", Namespace = OzParlayXNamespaces.NotificationManager)] public startSmsNotification Body;
    }

    [MessageContract(IsWrapped = false)]
    public class OzStartSmsNotificationResponseMessage
    {
        [MessageBodyMember(Name = "startSmsNotificationResponse", Namespace = OzParlayXNamespaces.NotificationManager)] public startSmsNotificationResponse Body;
    }

    [MessageContract(IsWrapped = false)]
    public class OzStopSmsNotificationMessage
    {
        [MessageHeader(Name = "RequestSOAPHeader", Namespace = OzParlayXNamespaces.Header)] public OzRequestSOAPHeader Header;
        [MessageBodyMember(Name = "stopSmsNotification", Namespace = OzParlayXNamespaces.NotificationManager)] public stopSmsNotification Body;
    }

    [MessageContract(IsWrapped = false)]
    public class OzStopSmsNotificationResponseMessage
    {
        [MessageBodyMember(Name = "stopSmsNotificationResponse", Namespace = OzParlayXNamespaces.NotificationManager)] public stopSmsNotificationResponse Body;
    }

    [ServiceContract(Namespace = "http://www.csapi.org/wsdl/parlayx/sms/send/v2_2/interface")]
    [XmlSerializerFormat(SupportFaults = true)]
    public interface IOzSendSms
    {
        /// <summary>
        /// An empty Action sends an empty SOAPAction header. ReplyAction * lets a reply with any
        /// action through instead of failing on a mismatch.
        /// </summary>
        [OperationContract(Action = "", ReplyAction = "*")]
        OzSendSmsResponseMessage sendSms(OzSendSmsMessage request);
    }

    [ServiceContract(Namespace = "http://www.csapi.org/wsdl/parlayx/sms/send/v2_2/interface")]
    [XmlSerializerFormat(SupportFaults = true)]
    public interface IOzGetSmsDeliveryStatus
    {
        [OperationContract(Action = "", ReplyAction = "*")]
        OzGetSmsDeliveryStatusResponseMessage getSmsDeliveryStatus(OzGetSmsDeliveryStatusMessage request);
    }

    [ServiceContract(Namespace = "http://www.csapi.org/wsdl/parlayx/sms/receive/v2_2/interface")]
    [XmlSerializerFormat(SupportFaults = true)]
    public interface IOzReceiveSms
    {
        [OperationContract(Action = "", ReplyAction = "*")]
        OzGetReceivedSmsResponseMessage getReceivedSms(OzGetReceivedSmsMessage request);
    }

    /// <summary>
    /// The notification manager contracts use the v2_3 namespace, in step with
    /// OzParlayXNamespaces.NotificationManager, while send and receive stay on v2_2.
    /// </summary>
    [ServiceContract(Namespace = "http://www.csapi.org/wsdl/parlayx/sms/notification_manager/v2_3/interface")]
    [XmlSerializerFormat(SupportFaults = true)]
    public interface IOzSmsNotificationManagerStart
    {
        [OperationContract(Action = "", ReplyAction = "*")]
        OzStartSmsNotificationResponseMessage startSmsNotification(OzStartSmsNotificationMessage request);
    }

    [ServiceContract(Namespace = "http://www.csapi.org/wsdl/parlayx/sms/notification_manager/v2_3/interface")]
    [XmlSerializerFormat(SupportFaults = true)]
    public interface IOzSmsNotificationManagerStop
    {
        [OperationContract(Action = "", ReplyAction = "*")]
        OzStopSmsNotificationResponseMessage stopSmsNotification(OzStopSmsNotificationMessage request);
    }

    /// <summary>
    /// Opens a channel of a service contract to a URL (HTTPS when the URL says so), makes one call
    /// and closes it.
    /// </summary>
    public static class OzParlayXChannel
    {
        /// <summary>
        /// A new binding and factory are built for each call, so nothing is shared between calls.
        /// The security mode comes from the URL scheme, compared case-insensitively: a URL starting
        /// with HTTPS: or https: gets transport security, and one starting with http: gets none.
        /// BasicHttpBinding defaults apply, including SOAP 1.1 and a 65,536-byte limit on received
        /// messages, so a larger reply fails with a quota error.
        /// </summary>
        public static TResult Call<TChannel, TResult>(string url, Func<TChannel, TResult> call)
        {
            var binding = new BasicHttpBinding(url.StartsWith("https:", StringComparison.OrdinalIgnoreCase)
                ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
            var factory = new ChannelFactory<TChannel>(binding, new EndpointAddress(url));
            TChannel channel = factory.CreateChannel();
            try
            {
                // Close runs only after the call has returned. If Close itself throws, the catch
                // below aborts both objects and the result is lost.
                TResult result = call(channel);
                ((IClientChannel)channel).Close();
                factory.Close();
                return result;
            }
            catch
            {
                ((IClientChannel)channel).Abort();
                // Abort is used rather than Close, because Close on a faulted channel throws and
                // would hide the original exception. throw; then rethrows that exception with its
                // stack, so a FaultException reaches the caller unchanged.
                factory.Abort();
                throw;
            }
        }
    }

    /// <summary>
    /// The SendSms service: sendSms and getSmsDeliveryStatus.
    /// </summary>
    public static class OzSendSmsImpl
    {
        /// <summary>
        /// Returns null when the channel gives back no response object. Otherwise it returns the
        /// body, whose result string in Parlay X is the request identifier that a later
        /// getSmsDeliveryStatus asks about.
        /// </summary>
        public static sendSmsResponse SendSms(sendSmsRequest request)
        {
            return OzParlayXChannel.Call<IOzSendSms, OzSendSmsResponseMessage>(request.Url,
                c => c.sendSms(new OzSendSmsMessage { Header = request.Header, Body = request.Body }))?.Body;
        }

        public static OzDeliveryInformation[] SendGetSmsDeliveryStatus(getSmsDeliveryStatusRequest request)
        {
            var response = OzParlayXChannel.Call<IOzGetSmsDeliveryStatus, OzGetSmsDeliveryStatusResponseMessage>(request.Url,
                c => c.getSmsDeliveryStatus(new OzGetSmsDeliveryStatusMessage { Header = request.Header, Body = request.Body }));
            // A missing body or result becomes an empty array, so callers can loop over the answer
            // without a null check.
            return response?.Body?.result ?? new OzDeliveryInformation[0];
        }
    }

    /// <summary>
    /// The ReceiveSms service: getReceivedSms.
    /// </summary>
    public static class OzGetReceivedSmsImpl
    {
        public static OzGetReceivedSmsResult SendGetReceivedSms(getReceivedSmsRequest request)
        {
            var response = OzParlayXChannel.Call<IOzReceiveSms, OzGetReceivedSmsResponseMessage>(request.Url,
                c => c.getReceivedSms(new OzGetReceivedSmsMessage { Header = request.Header, Body = request.Body }));
            // Follows the same rule as above: when no messages are held, SmsMessages comes back as
            // an empty array, never null.
            return new OzGetReceivedSmsResult { SmsMessages = response?.Body?.result ?? new OzSmsMessage[0] };
        }
    }

    /// <summary>
    /// The SmsNotificationManager service: startSmsNotification and stopSmsNotification.
    /// </summary>
    public static class OzSmsNotificationImpl
    {
        public static startSmsNotificationResponse SendStartSmsNotification(startSmsNotificationRequest request)
        {
            var response = OzParlayXChannel.Call<IOzSmsNotificationManagerStart, OzStartSmsNotificationResponseMessage>(request.Url,
                c => c.startSmsNotification(new OzStartSmsNotificationMessage { Header = request.Header, Body = request.Body }));
            // startSmsNotificationResponse carries no data, so a new empty one is returned when
            // none comes back.
            return response?.Body ?? new startSmsNotificationResponse();
        }

        public static void SendStopSmsNotification(stopSmsNotificationRequest request)
        {
            // The response is discarded; only an exception from Call signals that stopping failed.
            OzParlayXChannel.Call<IOzSmsNotificationManagerStop, OzStopSmsNotificationResponseMessage>(request.Url,
                c => c.stopSmsNotification(new OzStopSmsNotificationMessage { Header = request.Header, Body = request.Body }));
        }
    }

    /// <summary>
    /// Turns a Parlay X delivery information into the connection's delivery report.
    /// </summary>
    public static class OzUtilities
    {
        /// <summary>
        /// Cuts the first four characters off Address without checking them: tel:12345 becomes
        /// 12345. An address shorter than four characters throws ArgumentOutOfRangeException, and a
        /// null one throws NullReferenceException. messageId serves as SubmitReference and is
        /// printed as the correlator. The delivery state is logged before the report goes to the
        /// router, so the log entry exists even if routing throws.
        /// </summary>
        public static void ProcessDeliveryInformation(OzC_DriverMtnCameroon mainInstance, OzDeliveryInformation info, string messageId)
        {
            // Drops the four-character "tel:" prefix.
            string address = info.Address.Substring(4);
            var description = string.Format("Address: {0}, Correlator: {1}, DeliveryStatus: {2}", address, messageId, info.DeliveryStatus);
            // The delivery information names no originator, so FromAddress is left empty.
            var report = new OzDeliveryReport
            {
                SubmitReference = messageId,
                ToAddress = address,
                FromAddress = "",
                StatusMessage = description,
                DeliveryDate = OzDateTime.Now
            };
            // DeliveredToNetwork and DeliveredToTerminal count as delivered, and
            // DeliveryImpossible and DeliveryNotificationNotSupported as not delivered.
            // DeliveryUncertain and MessageWaiting fall to the default and are reported as
            // Unknown, as would any value added to the enum.
            switch (info.DeliveryStatus)
            {
                case OzDeliveryStatus.DeliveryImpossible:
                case OzDeliveryStatus.DeliveryNotificationNotSupported:
                    report.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.NotDelivered;
                    break;
                case OzDeliveryStatus.DeliveredToNetwork:
                case OzDeliveryStatus.DeliveredToTerminal:
                    report.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.Delivered;
                    break;
                default:
                    report.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.Unknown;
                    break;
            }
            mainInstance.Logger(OzC_DriverMtnCameroon.OZDRVMTN_INFO_DELIVERYREPORTRECEIVED, description);
            OzRouterDeliveryReport.Instance.ProcessDeliveryReport(mainInstance, report);
        }
    }
}
