using System;
using System.Xml.Serialization;

namespace elroDex.CPS.SendSmsService
{
	/// <summary>
	/// Where the operator sends the delivery receipt of a message: endpoint, interface name and
	/// the correlator that identifies the message.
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
