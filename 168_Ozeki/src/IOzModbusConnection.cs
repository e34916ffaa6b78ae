namespace Ozeki
{
    /// <summary>
    /// A connection to a Modbus line; the Modbus Gateway app lists these as its connections.
    /// </summary>
    public interface IOzModbusConnection
    {
    }
}
