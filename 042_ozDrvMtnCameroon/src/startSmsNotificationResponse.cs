namespace ozDrvMtnCameroon
{
	/// <summary>
	/// Empty answer of startSmsNotification.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.csapi.org/schema/parlayx/sms/notification_manager/v2_3/local")]
	[System.SerializableAttribute()]
	public partial class startSmsNotificationResponse
	{
	}
}
