/*
 * Holds the final-state date as a raw string; it does not parse or check the time format.
 */
namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("Final date")]
    public class OzSmpp_FinalDate : OzSmpp_PDUFieldString
    {
        public OzSmpp_FinalDate() { }
        public OzSmpp_FinalDate(string value) { Value = value; }

        public override string GetDescription() {
            return "Date and time when the queried message reached a final state";
        }
    }
}
