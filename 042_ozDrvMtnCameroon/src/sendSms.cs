/*
 * Request body serialized by SendSmsService.sendSms: the recipient addresses, sender name, text
 * and receipt reference.
 */
namespace ozDrvMtnCameroon
{
	/// <summary>
	/// Body of the Parlay X sendSms operation.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.csapi.org/schema/parlayx/sms/send/v2_2/local")]
	[System.SerializableAttribute()]
	public partial class sendSms
	{
		/// <summary>
		/// Each array entry becomes its own addresses element, typed anyURI.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("addresses", DataType = "anyURI")]
		public string[] addresses;

		public string senderName;

		public string message;

		public SimpleReferenceSendSms receiptRequest;
	}
}
