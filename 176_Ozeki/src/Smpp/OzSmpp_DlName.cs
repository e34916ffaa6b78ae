/*
 * Holds the distribution list name as a string PDU field, adding only its description.
 */
using System.Collections.Generic;
namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("Distribution list name")]
    public class OzSmpp_DlName : OzSmpp_PDUFieldString
    {
        public OzSmpp_DlName() { }
        public OzSmpp_DlName(string value) { Value = value; }

        public override string GetDescription() {
            return "Name of Distribution List.";
        }
    }
}
