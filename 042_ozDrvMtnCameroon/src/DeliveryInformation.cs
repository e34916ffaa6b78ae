/*
 * Holds one recipient address and its delivery status, read from XML in the SMS schema namespace.
 * Utilities.ProcessDeliveryInformation strips the address prefix and maps the status onto a
 * gateway delivery report.
 */
using System;

namespace ozDrvMtnCameroon
{
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.csapi.org/schema/parlayx/sms/v2_2")]
	[System.SerializableAttribute()]
	public partial class DeliveryInformation
	{

		private string addressField;

		/// <summary>
		/// An enum field, so it is never null; ProcessDeliveryInformation maps six named values of
		/// it.
		/// </summary>
		private DeliveryStatus deliveryStatusField;

		[System.Xml.Serialization.XmlElementAttribute(DataType = "anyURI", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string address
		{
			get
			{
				return this.addressField;
			}
			set
			{
				this.addressField = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public DeliveryStatus deliveryStatus
		{
			get
			{
				return this.deliveryStatusField;
			}
			set
			{
				this.deliveryStatusField = value;
			}
		}


	}



}
