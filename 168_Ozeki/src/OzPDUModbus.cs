namespace Ozeki
{
    /// <summary>
    /// This helper class represents a modbus protocol data unit (PDU).
    /// </summary>
    internal class OzPDUModbus : OzPDU
    {
        /// <summary>
        /// Function code of the message.
        /// </summary>
        public byte[] FunctionCode;

        /// <summary>
        /// Data content of the message to be sent.
        /// </summary>
        public byte[] Data;

        /// <summary>
        /// Puts the function code and data into a single byte array.
        /// </summary>
        public byte[] ToBytes()
        {
            // Function code followed by data, with no address or checksum.
            return CyneTraStrings.ConcatByteArrays(FunctionCode, Data);
        }
    }
}
