/*
 * One incoming SMS as the receive service returns it; Main.GetReceivedSms reads message,
 * senderAddress and dateTime and never reads smsServiceActivationNumber. Elements are unqualified,
 * so they are written without the type's namespace.
 */
using System;

namespace ozDrvMtnCameroon
{
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.csapi.org/schema/parlayx/sms/v2_2")]
	[System.SerializableAttribute()]
	public partial class SmsMessage
	{

		private string messageField;

		private string senderAddressField;

		private string smsServiceActivationNumberField;

		private System.DateTime dateTimeField;

		[System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string message
		{
			get
			{
				return this.messageField;
			}
			set
			{
				this.messageField = value;
			}
		}

		/// <summary>
		/// Main drops the first four characters as a "tel:" prefix, so a shorter value makes that
		/// poll fail.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(DataType = "anyURI", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string senderAddress
		{
			get
			{
				return this.senderAddressField;
			}
			set
			{
				this.senderAddressField = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute(DataType = "anyURI", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string smsServiceActivationNumber
		{
			get
			{
				return this.smsServiceActivationNumberField;
			}
			set
			{
				this.smsServiceActivationNumberField = value;
			}
		}

		/// <summary>
		/// A value type, so a missing element leaves DateTime.MinValue, which Main passes on as
		/// ReceivedTime.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public System.DateTime dateTime
		{
			get
			{
				return this.dateTimeField;
			}
			set
			{
				this.dateTimeField = value;
			}
		}
	}


}
