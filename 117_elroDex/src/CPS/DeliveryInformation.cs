using System;
using System.Xml.Serialization;

namespace elroDex.CPS
{
	/// <summary>
	/// Delivery status of a message at one address, as notifySmsDeliveryReceipt carries it.
	/// </summary>
	[Serializable]
	[XmlType(Namespace = "http://www.csapi.org/schema/parlayx/sms/v2_2")]
	public class DeliveryInformation
	{
		[XmlElement(DataType = "anyURI", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string address;

		[XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public DeliveryStatus deliveryStatus;
	}
}
