namespace Ozeki
{
    /// <summary>
    /// This class represents a Modbus message that can be sent to all devices connected to the same line. 
    /// </summary>
    internal class OzModbusMessageBroadcast : OzModbusMessage
    {
        /// <summary>
        /// Gets OzGPC_NumberPickerModbusAddress.BROADCAST_ADDR.
        /// </summary>
        public override int RecipientDeviceAddress { get { return OzGPC_NumberPickerModbusAddress.BROADCAST_ADDR; } }
    }
}
