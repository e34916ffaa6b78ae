using System;
using System.Xml.Serialization;

namespace elroDex.CPS.SmsNotificationManagerService
{
	/// <summary>
	/// Where the operator pushes incoming messages: endpoint, interface name and correlator.
	/// </summary>
	[Serializable]
	[XmlType(Namespace = "http://www.csapi.org/schema/parlayx/common/v2_1")]
	public class SimpleReference
	{
		[XmlElement(DataType = "anyURI", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string endpoint;

		[XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string interfaceName;

		[XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string correlator;
	}
}
