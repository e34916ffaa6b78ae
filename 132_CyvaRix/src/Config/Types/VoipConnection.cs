/*
 * Type of ConfigDriverVoip.Connection; Ata is 0 and the default.
 */
namespace CyvaRix.Config.Types
{
    public enum VoIPConnection
    {
        Ata, SipPbx
    }
}
