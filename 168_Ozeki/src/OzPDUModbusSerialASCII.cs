namespace Ozeki
{
    /// <summary>
    /// This helper class represents a modbus serial ASCII protocol data unit (PDU).
    /// </summary>
    public class OzPDUModbusSerialASCII : OzPDUModbusSerial
    {
    }
}
