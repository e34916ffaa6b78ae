using System.ServiceModel;

namespace prireFen
{
    /// <summary>
    /// The Parlay X SMS notification port the operator calls to hand over incoming messages and
    /// delivery reports; served by ParlayXImplReceiveSms through OzWebServiceHost.
    /// </summary>
    [ServiceContract(Namespace = "http://www.csapi.org/wsdl/parlayx/sms", ConfigurationName = "SmsNotificationBinding")]
    public interface SmsNotificationBinding
    {
        [OperationContract(Action = "", ReplyAction = "*")]
        notifySmsReceptionResponse notifySmsReception(notifySmsReceptionRequest request);
    }
}
