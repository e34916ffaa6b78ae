/*
 * XML shape of one incoming message, with every field an unqualified element.
 */
using System;
using System.Xml.Serialization;

namespace elroDex.CPS.ReveiceSmsService
{
	/// <summary>
	/// A Parlay X incoming message, as polled and as pushed by notifySmsReception.
	/// </summary>
	[Serializable]
	[XmlType(Namespace = "http://www.csapi.org/schema/parlayx/sms/v2_2")]
	public class SmsMessage
	{
		[XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string message;

		[XmlElement(DataType = "anyURI", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string senderAddress;

		[XmlElement(DataType = "anyURI", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string smsServiceActivationNumber;

		[XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public DateTime dateTime;

		/// <summary>
		/// Follows the XmlSerializer Specified pattern: when false, dateTime is left out on
		/// writing, and after reading it tells whether the element was present.
		/// </summary>
		[XmlIgnore]
		public bool dateTimeSpecified;
	}
}
