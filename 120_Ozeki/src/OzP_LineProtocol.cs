/*
 * A protocol layer that turns incoming text lines into line-protocol PDUs and encodes outgoing
 * PDUs back to the layer below. Received data must be an OzPDUString; it is trimmed before
 * decoding. A failed decode is logged and reported as invalid data, so nothing reaches the layer
 * above. On connect the layer takes over the log source of the layer below, so its messages appear
 * in that layer's log.
 */
using System;
using Ozeki;

namespace Ozeki
{
	[OzA_NiceTypeName("Line protocol")]
	[System.Runtime.Serialization.DataContract(Name = "OzP_LineProtocol", Namespace = "Ozeki")]
	public class OzP_LineProtocol : OzP
	{
		public override string ProtocolName => "Line";

		private void init()
		{
			LogFormatter = new OzLogFormatter_PlainText();
		}

		public OzP_LineProtocol()
			: base("P:LineProtocol")
		{
			init();
		}

		public OzP_LineProtocol(OzConf_P acc)
			: base(acc, "P:LineProtocol (" + acc.Name + ")")
		{
			init();
		}

		protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
		{
			OzPDULineProtocol lPDU = new OzPDULineProtocol();
			// The cast fails with an exception if the layer below passes up anything other than an
			// OzPDUString.
			if (!lPDU.Decode(((OzPDUString)data).ToString().Trim()))
			{
				OzLogger.Log(M.LogSource, LogLevel.Error, "Could not decode data line PDU '" + ((OzPDUString)data).ToString() + "'");
				return PDUReceivedResultType.InvalidDataReceived;
			}

			data = lPDU;

			return PDUReceivedResultType.SendToLayerAbove;
		}

		protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
		{
			// Outgoing data must already be an OzPDULineProtocol; its Encode result is what the
			// layer below receives.
			return SendDataToLayerBelow(((OzPDULineProtocol)data).Encode(), out transferReferenceIDorErrorMessage);
		}

		protected override OzConnectionState PerformConnect()
		{
			if (LayerBelow != null)
			{
				M.LogSource = LayerBelow.M.LogSource;
			}

			return base.PerformConnect();
		}

		public override string ToString() =>
			"Line protocol";
	}
}
