/*
 * Transceiver is 0 and the default when a field is unset.
 */
namespace CyvaRix.Config.Types
{
    public enum TransportMode
    {
        Transceiver, Transmitter, Receiver
    }
}
