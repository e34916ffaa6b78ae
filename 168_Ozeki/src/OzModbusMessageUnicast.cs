namespace Ozeki
{
    /// <summary>
    /// This class represents a Modbus message that can be sent to the a specific device
    /// connected to the Modbus line. 
    /// </summary>
    internal class OzModbusMessageUnicast : OzModbusMessage
    {

    }
}
