namespace ozDrvMtnCameroon
{
	/// <summary>
	/// Body of the Parlay X getReceivedSms operation.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.csapi.org/schema/parlayx/sms/receive/v2_2/local")]
	[System.SerializableAttribute()]
	public partial class getReceivedSms
	{
		public string registrationIdentifier;
	}
}
