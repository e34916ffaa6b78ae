namespace ozDrvMtnCameroon
{
	/// <summary>
	/// Body of the Parlay X stopSmsNotification operation.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.csapi.org/schema/parlayx/sms/notification_manager/v2_3/local")]
	[System.SerializableAttribute()]
	public partial class stopSmsNotification
	{
		public string correlator;
	}
}
