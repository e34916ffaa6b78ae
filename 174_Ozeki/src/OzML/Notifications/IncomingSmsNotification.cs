/*
 * Carries the data sent when an API extension receives an SMS. The message-based constructor
 * copies the sender, recipient, ID and content, the content exposed as Message, and records which
 * API extension received it.
 */
using Ozeki.Common;
using OzPBXPluginAPI.Message.SMS;

namespace Ozeki.OzML.Notifications
{
    [OzA_Api_NotificationDescription(NotificationType, "Sent when an API extension receives an SMS. This can be achived when the proper dialplan rules are set. The target URL is set in the HTTP API configuration.", OzApi_CommandCategory.ThirdPartyCallControl)]
    public class IncomingSmsNotification : OzApi_CommandResultNotification
    {
        public const string NotificationType = "IncomingSMS";

        /// <summary>
        /// Leaves every property, NotificationName included, at its default, so values must be
        /// assigned afterwards.
        /// </summary>
        public IncomingSmsNotification()
        {

        }

        /// <summary>
        /// The message's members are read directly, so message must not be null.
        /// </summary>
        public IncomingSmsNotification(SmsMessage message, string apiExtension)
        {
			NotificationName = NotificationType;
            Sender = message.Sender;
            Recipient = message.Recipient;
            ID = message.ID;
            Message = message.Content;
            ApiExtension = apiExtension;
        }

        [OzA_Api_Param("Sender", "SMS source number.", "3013340")]
        public string Sender
        {
            get;
            set;
        }

        [OzA_Api_Param("Recipient", "SMS destination number.", "5520133")]
        public string Recipient
        {
            get;
            set;
        }

        [OzA_Api_Param("ID", "ID of this message. It's useful when a delivery notification received later.", "{03E451C4-B97C-481B-8818-C3BC6EFEA036}")]
		public string ID
        {
            get;
            set;
        }

        [OzA_Api_Param("ApiExtension", "ID of the API extension who received the SMS.", "200")]
        public string ApiExtension
        {
            get;
            set;
        }

        [OzA_Api_Param("Message", "Content of the SMS.", "Hello")]
		public string Message
		{
			get;
			set;
		}
	}
}
