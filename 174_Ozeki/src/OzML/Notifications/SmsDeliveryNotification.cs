/*
 * Carries the delivery report for an SMS sent earlier with SendSMS. The constructor takes the
 * report's Status as Delivered and its CallbackId as ID, which lets the receiver match the report
 * to the message it sent, and records the API extension that sent it.
 */
using Ozeki.Common;
using OzPBXPluginAPI.Message.SMS;

namespace Ozeki.OzML.Notifications
{
    [OzA_Api_NotificationDescription(NotificationType, "Sent when the system reported that an SMS submitted before with the SendSMS command has reached its destination. The target URL is set in that command.", OzApi_CommandCategory.ThirdPartyCallControl)]
    public class SmsDeliveryNotification : OzApi_CommandResultNotification
    {
        public const string NotificationType = "SMSDeliveryReport";

        /// <summary>
        /// deliveryMessage is read directly, so it must not be null; NotificationName is set after
        /// the report fields are copied.
        /// </summary>
        public SmsDeliveryNotification(Ozeki.PBX.OzReportMessage deliveryMessage, string apiExtension)
        {
            Delivered = deliveryMessage.Status;
            ID = deliveryMessage.CallbackId;
            ApiExtension = apiExtension;
			NotificationName = NotificationType;
        }

        [OzA_Api_Param("Delivered", "If message is delivered, the value is true, false otherwise.", "true")]
        public bool Delivered
        {
            get;
            set;
        }

        [OzA_Api_Param("ID", "ID of the message for which delivery report received.", "{03E451C4-B97C-481B-8818-C3BC6EFEA036}")]
		public string ID
        {
            get;
            set;
        }

        [OzA_Api_Param("ApiExtension", "ID of the API extension who originally sent the SMS.", "200")]
        public string ApiExtension
        {
            get;
            set;
        }
    }
}
