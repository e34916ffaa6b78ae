using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// The top layer of a P2P link's stack: takes one S2S PDU or several at once from the link
	/// manager and hands each down to the encoder; received PDUs go up unchanged.
	/// </summary>
	[OzA_NiceTypeName("P2P multi send")]
	[DataContract(Name = "OzP_MultiSendS2S", Namespace = "Ozeki")]
	public class OzP_MultiSendS2S : OzP
	{
		public override string ProtocolName
		{
			get
			{
				return "MultiSendS2S";
			}
		}

		public override string ToString()
		{
			return "P2P multi send";
		}

		public override bool IsSupportedDataTypeFromAbove(object data)
		{
			return data is OzPDU_S2S || data is IEnumerable<OzPDU_S2S>;
		}

		public override bool IsSupportedDataTypeFromBelow(object data)
		{
			return data is OzPDU_S2S;
		}

		protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
		{
			IEnumerable<OzPDU_S2S> pdus = data as IEnumerable<OzPDU_S2S>;
			if (pdus == null)
			{
				return base.PerformSendData(data, out transferReferenceIDorErrorMessage);
			}

			OzProcResult result = OzProcResult.Pending;
			transferReferenceIDorErrorMessage = "";
			foreach (OzPDU_S2S pdu in pdus)
			{
				string reason;
				if (SendDataToLayerBelow(pdu, out reason) == OzProcResult.Rejected)
				{
					result = OzProcResult.Rejected;
					transferReferenceIDorErrorMessage = reason;
				}
			}
			return result;
		}

		public OzP_MultiSendS2S()
			: base("P:MultiSendS2S")
		{
		}

		public OzP_MultiSendS2S(OzConf_P acc)
			: base(acc, "P:MultiSendS2S (" + acc.Name + ")")
		{
		}
	}
}
