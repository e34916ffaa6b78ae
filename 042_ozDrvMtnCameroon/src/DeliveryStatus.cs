namespace ozDrvMtnCameroon
{
	/// <summary>
	/// Parlay X delivery status of a message at one address.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.csapi.org/schema/parlayx/sms/v2_2")]
	[System.SerializableAttribute()]
	public enum DeliveryStatus
	{
		DeliveredToNetwork,
		DeliveryUncertain,
		DeliveryImpossible,
		MessageWaiting,
		DeliveredToTerminal,
		DeliveryNotificationNotSupported
	}
}
