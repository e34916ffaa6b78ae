using System.Linq;
using System.Runtime.Serialization;
using System.Threading;

namespace Ozeki
{
    /// <summary>
    /// This protocol makes it possible to send Modbus messages to Modbus devices using the RTU standard.
    /// RTU is a compact binary transfer mode; each frame is closed with a CRC16 checksum.
    /// </summary>
    [DataContract(Name = "OzP_ModbusRTU", Namespace = "Ozeki")]
    public class OzP_ModbusRTU : OzP
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public OzP_ModbusRTU() : base("P:ModbusRTU")
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public OzP_ModbusRTU(OzConf_P conf) : base(conf, "P:ModbusRTU (" + conf.Name + ")")
        {

        }

        /// <summary>
        /// Returns the name of the protocol.
        /// </summary>
        public override string ToString()
        {
            return "Modbus RTU";
        }

        /// <summary>
        /// Processes incoming Modbus RTU frames.
        /// </summary>
        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
        {
            OzPDU pdu = data as OzPDU;
            byte[] bytes = pdu.Bytes;

            // Fewer than three bytes cannot hold data plus the two CRC bytes.
            if (bytes.Length < 3)
            {
                return PDUReceivedResultType.DoNothing;
            }
            // The last two bytes hold the CRC16 checksum
            byte[] byteCrc16 = CyneTraStrings.GetByteArraySubstring(bytes, bytes.Length - 2, 2);
            byte[] byteDataWithoutCrc16 = CyneTraStrings.GetByteArraySubstring(bytes, 0, bytes.Length - 2);

            byte[] newCrc16 = OzCheckSumCRC16.ComputeCrc(byteDataWithoutCrc16);

            // Compared byte by byte in the order ComputeCrc returns them.
            if (!byteCrc16.SequenceEqual(newCrc16))
            {
                OzLogger.Log(this.LogSource, LogLevel.Warning, "CRC16 error for data '" + bytes.ToHexString() + "'. Dropping packet.");
                // A bad frame is logged and reported as partial, so it is not passed up.
                return PDUReceivedResultType.DoNothing;
            }

            // The CRC is stripped, and only the address and PDU go up.
            pdu.Bytes = byteDataWithoutCrc16;
            return PDUReceivedResultType.SendToLayerAbove;
        }

        /// <summary>
        /// Sends messages to Modbus devices.
        /// </summary>
        protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
        {
            OzPDU pdu = data as OzPDU;
            byte[] bytes = pdu.Bytes;

            byte[] newCrc16 = OzCheckSumCRC16.ComputeCrc(bytes);

            byte[] crcBytes = CyneTraStrings.ConcatByteArrays(
                    new byte[][] { bytes, newCrc16 });

            // The CRC is appended first, then the sleep runs just before sending. The sleep blocks
            // the calling thread.
            pdu.Bytes = crcBytes;

            sleepToSupportRTU();

            return this.SendDataToLayerBelow(pdu, out transferReferenceIDorErrorMessage);
        }

        private void sleepToSupportRTU()
        {
            int timeBetweenRequests = (Config as OzConf_P_ModbusRTU).IntTimeBetweenRequests;
            // Waits only for 1 to 4999 ms. Zero, negative and larger values send at once.
            if (timeBetweenRequests < 5000 && timeBetweenRequests > 0)
            {
                Thread.Sleep(timeBetweenRequests);
            }
        }
    }
}
