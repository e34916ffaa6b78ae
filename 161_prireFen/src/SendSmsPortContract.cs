/*
 * Declares the WCF contract of four request-response operations that a client proxy calls in the
 * Parlay X SMS namespace.
 */
using System.ServiceModel;

namespace prireFen
{
    /// <summary>
    /// The Parlay X send SMS port, as SendSmsPortClient calls it.
    /// </summary>
    [ServiceContract(Namespace = "http://www.csapi.org/wsdl/parlayx/sms", ConfigurationName = "SendSmsPort")]
    public interface SendSmsPort
    {
        /// <summary>
        /// An empty Action sends an empty SOAP action, and ReplyAction "*" accepts any reply
        /// action; the other three operations use the same pair.
        /// </summary>
        [OperationContract(Action = "", ReplyAction = "*")]
        sendSmsResponse sendSms(sendSmsRequest request);

        [OperationContract(Action = "", ReplyAction = "*")]
        sendSmsLogoResponse sendSmsLogo(sendSmsLogoRequest request);

        [OperationContract(Action = "", ReplyAction = "*")]
        sendSmsRingToneResponse sendSmsRingTone(sendSmsRingToneRequest request);

        [OperationContract(Action = "", ReplyAction = "*")]
        getSmsDeliveryStatusResponse getSmsDeliveryStatus(getSmsDeliveryStatusRequest request);
    }
}
