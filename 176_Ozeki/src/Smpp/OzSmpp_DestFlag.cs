/*
 * Holds the one-byte dest_flag that selects the destination address format.
 */
namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("Dest flag")]
    public class OzSmpp_DestFlag : OzSmpp_PDUFieldEnum1Byte
    {
        public OzSmpp_DestFlag(byte value) { Value = value; }
    }
}
