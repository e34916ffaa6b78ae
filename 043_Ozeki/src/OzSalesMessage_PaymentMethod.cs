/*
 * Data-contract message types for adding or deleting a payment method, all deriving from one base
 * message type.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ozeki
{
	[DataContract(Name = "OzSalesMessage", Namespace = "Ozeki")]
	public class OzSalesMessage
	{

	}

	#region PaymentMethod

	[DataContract(Name = "OzSalesMessage_PaymentMethod_Add", Namespace = "Ozeki")]
	public class OzSalesMessage_PaymentMethod_Add : OzSalesMessage
	{
		/// <summary>
		/// DataContractSerializer includes fields marked DataMember even when they are private, so
		/// this one still travels in the message.
		/// </summary>
		[DataMember]
		OzPaymentOption PaymentMethod;
	}
	[DataContract(Name = "OzSalesMessage_PaymentMethod_Delete", Namespace = "Ozeki")]
	public class OzSalesMessage_PaymentMethod_Delete : OzSalesMessage
	{
		/// <summary>
		/// Identifies the payment method to delete by its ID, not by the whole object.
		/// </summary>
		[DataMember]
		string PaymentMethodID;
	}

	#endregion
}
