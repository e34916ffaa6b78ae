/*
 * Receives incoming SMS notifications over SOAP, picks the SMS Sunrise connection that owns the
 * called number and passes each message to that connection's OutToEngine. Any failure is thrown
 * back, so WCF answers with a SOAP fault.
 */
using System.Text.RegularExpressions;

namespace Ozeki {

    public class ImplSmsNotification_notifySmsReception : SmsNotification_notifySmsReception {
        public notifySmsReceptionResponse1 notifySmsReception(notifySmsReceptionRequest request) {

            OzC_SMSSunrise host = OzC_SMSSunrise.Instance;
            // Keeps only the digits of the activation number, so "+41 79 000" becomes "4179000",
            // which matches the digits-only telephone key that PerformConnect registers. With no
            // match, the last connected Instance handles the call.
            string key = (request == null || request.notifySmsReceptionElement == null || request.notifySmsReceptionElement.message == null)
                ? string.Empty
                : Regex.Replace(request.notifySmsReceptionElement.message.smsServiceActivationNumber ?? string.Empty, "[^0-9]", "");
            if (!string.IsNullOrEmpty(key) && OzC_SMSSunrise.Instances.ContainsKey(key)) {
                host = OzC_SMSSunrise.Instances[key];
            }

            // A request that failed to deserialize is logged and rejected. The message part itself
            // is not checked here, so a null message fails inside the try below and also becomes a
            // fault.
            if (request == null || request.notifySmsReceptionElement == null) {
                OzLogger.Log(host.LogSource, LogLevel.Error, "Error occured while parsing XML of a notifySmsReception request.");
                throw new System.Exception("notifySmsReception XML parsing failed");
            } else {
                try {
                    string msg = string.Format("{0};{1}", request.notifySmsReceptionElement.message.senderAddress, request.notifySmsReceptionElement.message.message);
                    OzLogger.Log(host.LogSource, LogLevel.Information, "Incoming notifySmsReception: Message Received: " + msg);

                    OzMessage message = new OzMessage();
                    message.Text = request.notifySmsReceptionElement.message.message;
                    message.FromAddress = request.notifySmsReceptionElement.message.senderAddress;
                    // An empty activation number is later replaced with the connection's
                    // configured telephone number by OutToEngine.
                    message.ToAddress = request.notifySmsReceptionElement.message.smsServiceActivationNumber;
                    message.SubmittedDate = request.notifySmsReceptionElement.message.dateTime;
                    host.OutToEngine(message);

                    return new notifySmsReceptionResponse1() {
                        notifySmsReceptionResponseElement = new notifySmsReceptionResponse() { result = "OK" }
                    };
                } catch (System.Exception e) {
                    OzLogger.Log(host.LogSource, LogLevel.Information, "Error occured while receiving a notifySmsReception message: " + e.Message + ".Returning SOAP fault message.");
                    throw new System.Exception("notifySmsReception failed: " + e.Message);
                }
            }
        }
    }
}
