/*
 * A protocol layer that turns objects into byte PDUs on the way down and back into managed items
 * on the way up, using the envelope serializer in both directions. Only OzPDU values are accepted
 * from below, which keeps the cast in the receive path valid. A deserialization that returns null
 * is reported as invalid data, and its error text is not used.
 */
using Ozeki;

namespace Ozeki
{
	[OzA_NiceTypeName("Serialization Layer")]
	[System.Runtime.Serialization.DataContract(Name = "OzP_SerializedTransport", Namespace = "Ozeki")]
	public class OzP_SerializedTransport : OzP
	{

		public override string ProtocolName => "Serialized";

		public OzP_SerializedTransport()
			: base("P:SerializedTransport")
		{


		}

		public OzP_SerializedTransport(OzConf_P acc)
			: base(acc, "P:SerializedTransport (" + acc.Name + ")")
		{


		}


		public override bool IsSupportedDataTypeFromBelow(object data) =>
			data is OzPDU;

		protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
		{
			object o = OzSerialize.Deserialize_Env_FromBytes(((OzPDU)data).Bytes, false, null, out string strErrMessage);
			if (o == null) return PDUReceivedResultType.InvalidDataReceived;
			// The cast throws if the bytes deserialize to something that is not an OzManagedItem.
			data = (OzManagedItem)o;
			return PDUReceivedResultType.SendToLayerAbove;
		}

		protected override Ozeki.OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
		{
			// Each outgoing object becomes exactly one PDU that wraps the serialized bytes.
			OzPDU pdu = new OzPDU(OzSerialize.Serialize_Env_ToBytes(data, false, null));
			return SendDataToLayerBelow(pdu, out transferReferenceIDorErrorMessage);
		}

		public override string ToString() =>
			"Serialized transport";
	}
}
