/*
 * Frames Modbus data as ASCII text. Sending hex-encodes the bytes with their LRC appended, between
 * a leading colon and a trailing CR LF. Receiving reverses this and checks the LRC before passing
 * the decoded bytes up.
 */
using Ozeki;
using System;
using System.Runtime.Serialization;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// This protocol can be used to encode Modbus PDUs into Modbus ASCII frames checked with an LRC checksum.
    /// </summary>
    [DataContract(Name = "OzP_ModbusASCII", Namespace = "Ozeki")]
    public class OzP_ModbusASCII : OzP
    {
        public override string ToString()
        {
            return "Modbus ASCII";
        }

        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
        {
            OzPDU pdu = data as OzPDU;
            byte[] bytes = pdu.Bytes;

            // Fewer than five bytes cannot hold the ':', the LRC characters and the trailing two bytes.
            if (bytes.Length < 5)
            {
                return PDUReceivedResultType.DoNothing;
            }
            // For a 9-byte frame holding two data bytes, the LRC characters are at indexes 5 and
            // 6. The data hex text is the 4 bytes from index 1, skipping the colon and the closing
            // two bytes.
            byte[] lrcBytes = CyneTraStrings.GetByteArraySubstring(bytes, bytes.Length - 4, 2);
            byte[] modbusBytes = CyneTraStrings.GetByteArraySubstring(bytes, 1, bytes.Length - 5);

            byte originalLrc = Convert.ToByte(new string(Encoding.ASCII.GetChars(lrcBytes)), 16);

            byte[] asciiBytes = CyneTraStrings.FromHexStringFast(new string(Encoding.ASCII.GetChars(modbusBytes)));

            byte newLrc = OzCheckSumLrc.ComputeLrc(asciiBytes);

            // A mismatched checksum drops the frame with a warning instead of passing it up.
            if (originalLrc != newLrc)
            {
                OzLogger.Log(this.LogSource, LogLevel.Warning, "LRC error for data '" + bytes.ToHexString() + "'. Dropping packet.");
                return PDUReceivedResultType.DoNothing;
            }

            // The decoded binary bytes replace the text in the same PDU before it goes up.
            pdu.Bytes = asciiBytes;
            return PDUReceivedResultType.SendToLayerAbove;
        }

        protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
        {
            OzPDU pdu = data as OzPDU;
            byte[] bytes = pdu.Bytes;

            byte newLrc = OzCheckSumLrc.ComputeLrc(bytes);

            // The LRC is computed on the binary bytes and appended before hex encoding, so it
            // appears as the last two hex characters.
            byte[] hexBytes = CyneTraStrings.ConcatByteArrays(
                new byte[][] { bytes, new byte[] { newLrc } });

            string text = ":" + hexBytes.ToHexString() + "\r\n";

            OzPDUString textPdu = new OzPDUString(text);

            return this.SendDataToLayerBelow(textPdu, out transferReferenceIDorErrorMessage);
        }
    }
}
