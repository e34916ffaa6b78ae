/*
 * Wraps outgoing Modbus frames in a 6-byte TCP header and unwraps incoming ones. Sending pauses
 * for the configured time, then prefixes a transaction ID that increments per request and the
 * payload length. Received TCP chunks accumulate in a shared input buffer, from which each
 * complete frame is cut and raised as a new PDU; partial data waits for the next chunk.
 * PerformConnect clears both the buffer and the transaction counter.
 */
using System.Runtime.Serialization;
using System.Threading;

namespace Ozeki
{
    /// <summary>
    /// This protocol can be used to encapsulate Modbus RTU PDUs into TCP/IP packets.
    /// </summary>
    [DataContract(Name = "OzP_ModbusTCP", Namespace = "Ozeki")]
    public class OzP_ModbusTCP : OzP
    {
        /// <summary>
        /// Holds the next transaction ID, which wraps back to 0 once it reaches short.MaxValue.
        /// </summary>
        private int _transationID;
        /// <summary>
        /// Holds bytes received but not yet consumed; it is null when nothing is pending.
        /// </summary>
        private byte[] inputBuffer;

        public OzP_ModbusTCP(OzConf_P conf) : base(conf, "P:ModbusTCP (" + conf.Name + ")")
        {

        }

        protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
        {
            // The pause comes first, so each send waits before the header is built and the data is
            // passed on.
            sleepToSupportRTU();

            OzPDU pdu = data as OzPDU;
            byte[] modbusRtuPacket = pdu.Bytes;
            byte[] headerOfModbusTcpPacket = createHeader(modbusRtuPacket.Length);

            byte[] modbusTcpPacket = CyneTraStrings.ConcatByteArrays
                (new byte[][] { headerOfModbusTcpPacket, modbusRtuPacket });
            pdu.Bytes = modbusTcpPacket;
            return base.PerformSendData(data, out transferReferenceIDorErrorMessage);
        }

        private void sleepToSupportRTU()
        {
            int timeBetweenRequests = (Config as OzConf_P_ModbusTCP).ConfigOfModbusRTU.IntTimeBetweenRequests;
            // Pauses only for values from 1 to 4999 ms; 0 or less sends at once.
            if (timeBetweenRequests < 5000 && timeBetweenRequests > 0)
            {
                Thread.Sleep(timeBetweenRequests);
            }
        }

        private byte[] createHeader(int dataLength)
        {
            //Header:
            //                2                 2              1            1         1               1
            //[Transaction][Protocol ID][Length of packet] [Modbus ID] [ReadType] [Count of data][Data]
            //00 00          00 00          00 05             02         03          00 10 00 04
            int protocolID = 0;
            // With transaction ID 258 and 6 payload bytes, the header is 01 02 00 00 00 06: the ID
            // high and low byte, protocol ID 0, then the length high and low byte.
            byte[] header = new byte[] { (byte)(_transationID >> 8), (byte)(_transationID),
                0, 0, 0, 0};
            _transationID += 1;
            if (_transationID >= short.MaxValue) _transationID = 0;
            header[2] = (byte)(protocolID >> 8);
            header[3] = (byte)protocolID;
            header[4] = (byte)(dataLength >> 8); // Length of package
            header[5] = (byte)dataLength; // Length of package

            return header;
        }

        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
        {
            OzPDU pdu = data as OzPDU;
            addToInputBuffer(pdu);

            if (inputBuffer.Length < 6)
            {
                return PDUReceivedResultType.DoNothing;
            }

            while (inputBuffer != null)
            {
                byte[] bytesOfPDU = getPDUfromInputBuffer();
                if (bytesOfPDU == null)
                {
                    break;
                }
                OzPDU pduFromBuffer = new OzPDU(bytesOfPDU);
                CallOnDataReceived(pduFromBuffer);
            }

            // Always returns DoNothing because the original chunk is never passed up; complete
            // frames have already been raised one by one.
            return PDUReceivedResultType.DoNothing;
        }

        private byte[] getPDUfromInputBuffer()
        {
            if (inputBuffer.Length < 6)
            {
                return null;
            }
            // 16 byte * first byte + 5th byte => data value
            int lengthOfPDU = (inputBuffer[4] * 16) + inputBuffer[5];
            // Returns null while the buffered bytes are fewer than header plus payload, leaving
            // the partial frame in place.
            if (inputBuffer.Length < (lengthOfPDU + 6))
            {
                return null;
            }
            byte[] firstPacket = CyneTraStrings.GetByteArraySubstring(inputBuffer, 6, lengthOfPDU);
            // An exact fit empties the buffer; otherwise the remainder after this frame is kept
            // for the next extraction.
            if (inputBuffer.Length == (lengthOfPDU + 6))
            {
                inputBuffer = null;
                return firstPacket;
            }
            inputBuffer = CyneTraStrings.GetByteArraySubstring(inputBuffer, 6 + lengthOfPDU, inputBuffer.Length - 6 - lengthOfPDU);
            return firstPacket;
        }

        private void addToInputBuffer(OzPDU pdu)
        {
            if (inputBuffer == null)
            {
                inputBuffer = pdu.Bytes;
                return;
            }

            byte[] newPDU = CyneTraStrings.ConcatByteArrays(new byte[][] { inputBuffer, pdu.Bytes });
            inputBuffer = newPDU;
        }

        protected override OzConnectionState PerformConnect()
        {
            inputBuffer = null;
            _transationID = 0;
            return base.PerformConnect();
        }
    }
}
