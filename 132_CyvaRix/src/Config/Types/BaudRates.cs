namespace CyvaRix.Config.Types
{
    /// <summary>
    /// Br9600 is 0, not 9600; each name's number differs from its value.
    /// </summary>
    public enum BaudRates
    {
        Br9600, Br14400, Br19200, Br38400, Br56000, Br57600, Br115200, Br230400, Br460800, Br921600
    }
}
