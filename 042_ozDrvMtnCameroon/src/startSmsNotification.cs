/*
 * Request body sent by SmsNotificationManagerService.startSmsNotification: the notification
 * reference, the activation number and a criteria string.
 */
namespace ozDrvMtnCameroon
{
	/// <summary>
	/// Body of the Parlay X startSmsNotification operation.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.csapi.org/schema/parlayx/sms/notification_manager/v2_3/local")]
	[System.SerializableAttribute()]
	public partial class startSmsNotification
	{
		public SimpleReferenceNotification reference;

		/// <summary>
		/// Serialized as an xs:anyURI element rather than as a plain string.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(DataType = "anyURI")]
		public string smsServiceActivationNumber;

		public string criteria;
	}
}
