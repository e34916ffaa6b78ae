using System;
using System.Xml.Serialization;

namespace elroDex.CPS
{
	/// <summary>
	/// Parlay X delivery status of a message at one address.
	/// </summary>
	[Serializable]
	[XmlType(Namespace = "http://www.csapi.org/schema/parlayx/sms/v2_2")]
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
