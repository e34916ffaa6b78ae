namespace Ozeki
{
    /// <summary>
    /// This helper class represents the parts of a modbus serial protocol data unit (PDU) 
    /// that are common for both the ASCII and RTU transmission modes.
    /// </summary>
    public class OzPDUModbusSerial : OzPDU
    {
        /// <summary>
        /// Modbus device address given as an integer.
        /// </summary>
        private int ModbusAddress;

        /// <summary>
        /// The data to be deliered by Modbus.
        /// </summary>
        private OzPDUModbus PDU;

        /// <summary>
        /// Redundancy byte array that makes it possible to detect data corruption during message transmission.
        /// </summary>
        private byte[] RedundancyChecking;
    }
}
