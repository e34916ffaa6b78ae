/*
 * Receives delivery receipt notifications over SOAP and turns each into an OzDeliveryReport. It
 * hands the report to the matching SMS Sunrise connection's ProcessDeliveryReport, which logs it
 * and forwards it to the delivery report router. Failures are logged and rethrown, so WCF answers
 * with a SOAP fault.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace Ozeki {

    public class implSmsNotification_notifySmsDeliveryReceipt : SmsNotification_notifySmsDeliveryReceipt {

        public notifySmsDeliveryReceiptResponse1 notifySmsDeliveryReceipt(notifySmsDeliveryReceiptRequest request) {

            OzC_SMSSunrise host = OzC_SMSSunrise.Instance;
            // The connection is chosen by the digits of the reported address among the keys
            // PerformConnect registers: username, telephone number and the telephone number's
            // digits. With no match, the last connected Instance is used.
            string key = (request == null || request.notifySmsDeliveryReceiptElement == null || request.notifySmsDeliveryReceiptElement.deliveryStatus == null)
                ? string.Empty
                : Regex.Replace(request.notifySmsDeliveryReceiptElement.deliveryStatus.address ?? string.Empty, "[^0-9]", "");
            if (!string.IsNullOrEmpty(key) && OzC_SMSSunrise.Instances.ContainsKey(key)) {
                host = OzC_SMSSunrise.Instances[key];
            }

            if (request == null || request.notifySmsDeliveryReceiptElement == null) {
                OzLogger.Log(host.LogSource, LogLevel.Error, "Error occured while parsing XML of a notifySmsDeliveryReport request.");
                throw new System.Exception("notifySmsDeliveryReceiptResponse1 XML parsing failed");
            } else {
                try {
                    // A missing deliveryStatus throws here and is turned into a fault by the catch
                    // below.
                    string dr = string.Format("{0};{1}", request.notifySmsDeliveryReceiptElement.deliveryStatus.address, request.notifySmsDeliveryReceiptElement.deliveryStatus.deliveryStatus);
                    OzLogger.Log(host.LogSource, LogLevel.Information, "Incoming notifySmsDeliveryReceipt: Delivery Report Received:" + dr);

                    OzDeliveryReport hrdr = new OzDeliveryReport();
                    hrdr.DeliveredToAddress = request.notifySmsDeliveryReceiptElement.deliveryStatus.address;
                    // The submit reference comes from the RECEIPTED_MESSAGE_ID SMPP parameter,
                    // which In adds to outgoing messages only when smReceiptedMessageId is set;
                    // without it the reference is empty. A null smppParams list or a null key
                    // throws and becomes a fault.
                    SmppParam p = request.notifySmsDeliveryReceiptElement.smppParams.FirstOrDefault(param => param.key.Equals("RECEIPTED_MESSAGE_ID"));
                    hrdr.SubmitReference = (p == null) ? string.Empty : p.@string;
                    // DeliveredToTerminal and DeliveryAccepted both count as delivered. Every
                    // other listed status is not delivered and gets a short reason, and any status
                    // outside the listed cases is reported as "Unknown".
                    switch (request.notifySmsDeliveryReceiptElement.deliveryStatus.deliveryStatus) {
                        case DeliveryStatus.DeliveredToTerminal: hrdr.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.Delivered; break;
                        case DeliveryStatus.DeliveryAccepted: hrdr.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.Delivered; break;
                        case DeliveryStatus.DeliveryImpossible: hrdr.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.NotDelivered; hrdr.StatusMessage = "Delivery impossible"; break;
                        case DeliveryStatus.Rejected: hrdr.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.NotDelivered; hrdr.StatusMessage = "Rejected"; break;
                        case DeliveryStatus.Deleted: hrdr.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.NotDelivered; hrdr.StatusMessage = "Deleted"; break;
                        case DeliveryStatus.DeliveryExpired: hrdr.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.NotDelivered; hrdr.StatusMessage = "Expired"; break;
                        default: hrdr.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.NotDelivered; hrdr.StatusMessage = "Unknown"; break;
                    }
                    host.ProcessDeliveryReport(hrdr);

                    // The result "OK" acknowledges the receipt only after ProcessDeliveryReport
                    // returned without throwing.
                    return new notifySmsDeliveryReceiptResponse1() {
                        notifySmsDeliveryReceiptResponseElement = new notifySmsDeliveryReceiptResponse() { result = "OK" }
                    };
                } catch (System.Exception e) {
                    OzLogger.Log(host.LogSource, LogLevel.Error, "Error occured while receiving a notifySmsDeliverReceipt message " + e.Message + ". Returing SOAP fault message.");
                    throw new System.Exception("notifySmsDeliveryReceipt failed: " + e.Message);
                }
            }
        }
    }
}
