using System;
using System.Runtime.Serialization;

namespace Ozeki.Smpp
{
    /// <summary>
    /// Cuts the byte stream received from the transport into whole SMPP PDUs: each PDU starts with
    /// its length (command_length, 4 bytes big-endian, the 16-byte header included). A PDU split
    /// over several reads is joined, several PDUs in one read are passed up one by one. Data sent
    /// down passes unchanged.
    /// </summary>
    [OzA_NiceTypeName("SMPP PDU extractor")]
    [DataContract(Name = "OzP_SmppPduExtractor", Namespace = "Ozeki.Smpp")]
    public class OzP_SmppPduExtractor : OzP
    {
        private readonly object lockobject = new object();
        private OzByteSegmentList inputBuffer = new OzByteSegmentList();

        public OzP_SmppPduExtractor()
            : base("P:SmppPduExtractor")
        {
            init();
        }

        public OzP_SmppPduExtractor(OzConf_P acc)
            : base(acc, "P:SmppPduExtractor (" + acc.Name + ")")
        {
            init();
        }

        private void init()
        {
            LogFormatter = new OzLogFormatter_HexBytesAndPlainText();
        }

        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
        {
            lock (lockobject)
            {
                inputBuffer.segments.Add(((OzPDU)data).Bytes);
                byte[] bytes = inputBuffer.bytes;
                int pos = 0;
                while (bytes.Length - pos >= 4)
                {
                    int length = (bytes[pos] << 24) | (bytes[pos + 1] << 16) | (bytes[pos + 2] << 8) | bytes[pos + 3];
                    if (length < OzSmpp_PDUHeader.HEADERLENGTH)
                    {
                        // No PDU is that short: the rest is handed up as it is, and the SMPP
                        // layer reports it as an invalid PDU.
                        byte[] rest = new byte[bytes.Length - pos];
                        Buffer.BlockCopy(bytes, pos, rest, 0, rest.Length);
                        pos = bytes.Length;
                        CallOnDataReceived(new OzPDU(rest));
                        break;
                    }
                    if (bytes.Length - pos < length)
                        break;
                    byte[] pdu = new byte[length];
                    Buffer.BlockCopy(bytes, pos, pdu, 0, length);
                    pos += length;
                    CallOnDataReceived(new OzPDU(pdu));
                }
                inputBuffer.segments.Clear();
                if (pos < bytes.Length)
                {
                    byte[] remaining = new byte[bytes.Length - pos];
                    Buffer.BlockCopy(bytes, pos, remaining, 0, remaining.Length);
                    inputBuffer.segments.Add(remaining);
                }
            }
            return PDUReceivedResultType.DoNothing;
        }

        protected override OzConnectionState PerformConnect()
        {
            lock (lockobject)
                inputBuffer.segments.Clear();
            if (LayerBelow != null)
                LogSource = LayerBelow.LogSource;
            return base.PerformConnect();
        }

        public override string ToString()
        {
            return "SmppPduExtractor";
        }
    }
}
