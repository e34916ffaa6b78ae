namespace ozDrvMtnCameroon
{
	/// <summary>
	/// Answer of sendSms: the request identifier getSmsDeliveryStatus asks about.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.csapi.org/schema/parlayx/sms/send/v2_2/local")]
	[System.SerializableAttribute()]
	public partial class sendSmsResponse
	{
		public string result;
	}
}
