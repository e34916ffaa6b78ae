/*
 * Holds the count of unsuccessful destinations; one byte limits it to 0–255, and that many
 * unsuccess_sme entries are expected to follow.
 */
namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("No unsuccess")]
    public class OzSmpp_NoUnsuccess : OzSmpp_PDUFieldEnum1Byte
    {
        public OzSmpp_NoUnsuccess() { }
        public OzSmpp_NoUnsuccess(byte value) { Value = value; }

        public override string GetDescription() {
            return "The number of messages to destination SME addresses that were unsuccessfully submitted to the MC. This is followed by the specified number of unsuccessful SMEs, each specified in a unsuccess_sme field.";
        }
    }
}
