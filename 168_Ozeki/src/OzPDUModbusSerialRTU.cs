namespace Ozeki
{
    /// <summary>
    /// This helper class represents a modbus serial RTU protocol data unit (PDU).
    /// </summary>
    public class OzPDUModbusSerialRTU : OzPDUModbusSerial
    {
    }
}
