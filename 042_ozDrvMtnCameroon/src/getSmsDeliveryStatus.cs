namespace ozDrvMtnCameroon
{
	/// <summary>
	/// Body of the Parlay X getSmsDeliveryStatus operation.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.csapi.org/schema/parlayx/sms/send/v2_2/local")]
	[System.SerializableAttribute()]
	public partial class getSmsDeliveryStatus
	{
		public string requestIdentifier;
	}
}
