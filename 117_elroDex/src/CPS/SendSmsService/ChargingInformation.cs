/*
 * XML shape of the charging data of a message.
 */
using System;
using System.Xml.Serialization;

namespace elroDex.CPS.SendSmsService
{
	/// <summary>
	/// Parlay X charging of a message; the connection sends none.
	/// </summary>
	[Serializable]
	[XmlType(Namespace = "http://www.csapi.org/schema/parlayx/common/v2_1")]
	public class ChargingInformation
	{
		[XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string description;

		[XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string currency;

		[XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public decimal amount;

		/// <summary>
		/// A decimal cannot be null, so XmlSerializer writes amount only when this flag is true.
		/// The flag itself is never serialized.
		/// </summary>
		[XmlIgnore]
		public bool amountSpecified;

		[XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string code;
	}
}
