namespace Ozeki
{
    /// <summary>
    /// This class represents a Modbus message addressed to a device.
    /// </summary>
    internal class OzModbusMessage
    {
        /// <summary>
        /// Modbus address of the recipient device as an integer.
        /// </summary>
        public virtual int RecipientDeviceAddress { get; set; }
    }
}
