/*
 * Splits incoming bytes into messages at a single terminator byte from an OzConf_P_EtxBytes,
 * keeping the terminator at the end of each delivered message. Chunks are collected in a list
 * until one containing the terminator arrives. Then all collected bytes are joined, the first
 * message is cut off and delivered, and any leftover is fed back through the receive path. ConfEtx
 * casts Config on every use, so the config must be an OzConf_P_EtxBytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// This class separates the data based on the etx boundary.
    /// 
    /// In case of a fragmented data, it will reconstruct the data, and forward the complete data to the upper layer.
    /// </summary>
    [OzA_NiceTypeName("PDU extractor")]
    [DataContract(Name = "OzP_EtxPduExtractorBytes", Namespace = "Ozeki")]
    public class OzP_EtxPduExtractorBytes : OzP
    {

        StringBuilder inputBuffer;
        /// <summary>
        /// Holds received chunks not yet delivered. Empty chunks are never added.
        /// </summary>
        List<byte[]> inputBytes;

        public OzP_EtxPduExtractorBytes()
            : base("P:EtxPduExtractorBytes")
        {
            init();
        }

        public OzP_EtxPduExtractorBytes(OzConf_P acc)
            : base(acc, "P:EtxPduExtractorBytes (" + acc.Name + ")")
        {
            init();
        }

        void init()
        {
            LogFormatter = new OzLogFormatter_HexBytesAndPlainText();
            inputBytes = new List<byte[]>();
        }

        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
        {
            OzPDUString dataStr = (OzPDUString)data;
            if (dataStr.Bytes.Length != 0)
            {
                inputBytes.Add(dataStr.Bytes);
            }
            
            // Only the newest chunk is searched, because earlier chunks held no terminator when
            // they were added.
            if (Locate(dataStr.Bytes, ConfEtx.etx) == -1)
            { // Keep buffering input until we encounter an etx segment
                return PDUReceivedResultType.DoNothing;
            }

            passToUpperLayer();
            return PDUReceivedResultType.DoNothing;
        }

        /// <summary>
        /// After one message is delivered, the leftover is taken as the list's only entry and the
        /// list is cleared. The leftover is then resubmitted, which re-adds it and extracts again
        /// if it holds another terminator.
        /// </summary>
        private void passToUpperLayer()
        {
            OzPDUString pdu = extractDataBytes();
            CallOnDataReceived(pdu);
            if (inputBytes.Count > 0)
            {
                byte[] nextPDU = inputBytes[0];
                inputBytes.Clear();
                object pduobj = new OzPDUString(nextPDU);
                ProcessDataReceivedFromLayerBelow(ref pduobj);
            }
        }

        private OzPDUString extractDataBytes()
        {
            // Joins all chunks in order. With terminator 3, chunks [65,66] and [67,3,68] give
            // [65,66,67,3,68].
            byte[] alldata = CyneTraStrings.ConcatByteArrays(inputBytes);
            inputBytes.Clear();
            int index = Locate(alldata, ConfEtx.etx);
            // The message keeps its terminator, so index 3 gives the four bytes [65,66,67,3].
            byte[] pdu = new byte[index + 1];
            Buffer.BlockCopy(alldata, 0, pdu, 0, index + 1);

            OzPDUString pd = new OzPDUString(pdu);

            // Bytes after the terminator, here [68], become the list's only entry.
            if (index + 1 < alldata.Length)
            {
                int bytesLeft = alldata.Length - index - 1;
                byte[] nextPDU = new byte[bytesLeft];
                Buffer.BlockCopy(alldata, index + 1, nextPDU, 0, bytesLeft);
                inputBytes.Add(nextPDU);
            }

            return pd;
        }

        public OzConf_P_EtxBytes ConfEtx
        {
            get
            {
                return (OzConf_P_EtxBytes)Config;
            }
        }

        /// <summary>
        /// The cast keeps only the low eight bits of the character code.
        /// </summary>
        public static OzConf_P_EtxBytes CreateConfig(char etx)
        {
            return new OzConf_P_EtxBytes((byte)etx);
        }

        public static OzConf_P_EtxBytes CreateConfig(byte etx)
        {
            return new OzConf_P_EtxBytes(etx);
        }

        public override string ToString()
        {
            return "EtxPDUExtractorBytes";
        }

        protected override OzConnectionState PerformConnect()
        {
            if (LayerBelow != null)
            {
                M.LogSource = LayerBelow.M.LogSource;
            }
            return base.PerformConnect();
        }

        /// <summary>
        /// Scans linearly and returns the first index of the byte, or -1 when the byte is absent or
        /// the array is empty.
        /// </summary>
        private static int Locate(byte[] array, Byte candidate)
        {
            for (int i = 0; i < array.Length; ++i)
                if (array[i] == candidate)
                    return i;
            return -1;
        }
    }
}
