using System;
using System.Runtime.Serialization;
using System.Text;

namespace Ozeki
{
	/// <summary>
	/// Turns the S2S PDUs of the link manager into the text frames of the layer below (the JSON of
	/// OzPDU_S2S.Encode) and back. Outgoing PDUs get this link's ID, and welcomes its priority.
	/// </summary>
	[OzA_NiceTypeName("P2P transport encoder")]
	[DataContract(Name = "OzP_P2PTransport_Encoder", Namespace = "Ozeki")]
	public class OzP_P2PTransport_Encoder : OzP
	{
		/// <summary>
		/// The ID of the link; the welcome of the higher priority side sets it on both ends.
		/// </summary>
		public string ID { get; set; }

		public int Priority { get; set; }

		public override string ProtocolName
		{
			get
			{
				return "P2PTransport";
			}
		}

		public override string ToString()
		{
			return "P2P transport encoder";
		}

		public override bool IsSupportedDataTypeFromBelow(object data)
		{
			return data is OzPDU;
		}

		public override bool IsSupportedDataTypeFromAbove(object data)
		{
			return data is OzPDU_S2S;
		}

		protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
		{
			string text = Encoding.UTF8.GetString(((OzPDU)data).Bytes);
			string errorMessage;
			OzPDU_S2S pdu = OzPDU_S2S.Decode(text, out errorMessage);
			if (pdu == null)
			{
				OzLogger.Log(M.LogSource, LogLevel.Warning, "[P2P encoder] PDU dropped. " + errorMessage);
				return PDUReceivedResultType.DoNothing;
			}
			data = pdu;
			return PDUReceivedResultType.SendToLayerAbove;
		}

		protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
		{
			OzPDU_S2S s2s = (OzPDU_S2S)data;
			s2s.LinkID = ID;
			OzPDU_S2S_Welcome welcome = s2s as OzPDU_S2S_Welcome;
			if (welcome != null)
			{
				welcome.Priority = Priority;
			}

			OzPDUString pdu = new OzPDUString(Encoding.UTF8.GetBytes(s2s.Encode()));
			pdu.Tag = data;
			return SendDataToLayerBelow(pdu, out transferReferenceIDorErrorMessage);
		}

		public override void CallOnSubmitFailed(object pdu, string errorMessage)
		{
			base.CallOnSubmitFailed(untag(pdu), errorMessage);
		}

		public override void CallOnSubmitSuccessful(object pdu, string transferReferneceID)
		{
			base.CallOnSubmitSuccessful(untag(pdu), transferReferneceID);
		}

		private static object untag(object pdu)
		{
			OzPDU ozpdu = pdu as OzPDU;
			if (ozpdu != null && ozpdu.Tag != null)
			{
				return ozpdu.Tag;
			}
			return pdu;
		}

		public OzP_P2PTransport_Encoder()
			: base("P:P2PTransport")
		{
			init();
		}

		public OzP_P2PTransport_Encoder(OzConf_P acc)
			: base(acc, "P:P2PTransport (" + acc.Name + ")")
		{
			init();
		}

		private void init()
		{
			ID = Guid.NewGuid().ToString();
			Priority = new Random().Next(1000);
		}
	}
}
