/*
 * Holds the destination count as one byte, which gives the 255 maximum named in its description.
 */
namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("Number of dests")]
    public class OzSmpp_NumberOfDests : OzSmpp_PDUFieldEnum1Byte
    {
        public OzSmpp_NumberOfDests() { }
        public OzSmpp_NumberOfDests(byte value) { Value = value; }


        public override string GetDescription() {
            return "Number of destination addresses – indicates the number of destinations that are to follow. A maximum of 255 destination addresses are allowed.";
        }
    }
}
