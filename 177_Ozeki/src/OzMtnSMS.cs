/*
 * Data contract holding one SMS message for serialization, with public fields.
 */
using System.Runtime.Serialization;

namespace Ozeki {
    [DataContract]
    public class OzMtnSMS
	{
		[DataMember]
		public string senderAddress;

		/// <summary>
		/// An array, so one message can name several receivers.
		/// </summary>
		[DataMember]
		public string[] receiverAddress;

		[DataMember]
		public string message;

		[DataMember]
		public string clientCorrelator;
	}
}
