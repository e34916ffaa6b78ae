/*
 * Builds a composite destination address whose member fields depend on the destination flag passed
 * at construction.
 */
using System.Collections.Generic;
namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("Dest address")]
    public class OzSmpp_DestAddress : OzSmpp_PDUSegment
    {
        OzSmpp_DestFlagName _name;

        public OzSmpp_DestFlag DestFlag { get; set; }
        public OzSmpp_Address DestAddress { get; set; }
        public OzSmpp_DlName DlName { get; set; }

        public OzSmpp_DestAddress(OzSmpp_DestFlagName flagName) {
            _name = flagName;
            // CreateFields has to run before AddFields, because AddFields adds the instances it
            // creates.
            CreateFields();
            AddFields();
        }

        public override void CreateFields() {
            DestFlag = new OzSmpp_DestFlag((byte)_name);
            DestAddress = new OzSmpp_Address();
            DlName = new OzSmpp_DlName();
        }

        public override void AddFields() {
            Fields.Add(DestFlag);
            // An SME flag yields DestFlag then DestAddress, and a distribution-list flag yields
            // DestFlag then DlName. Any other flag leaves DestFlag as the only field, though all
            // three objects exist.
            if (_name == OzSmpp_DestFlagName.SmeAddress) Fields.Add(DestAddress);
            else if (_name == OzSmpp_DestFlagName.DistributionListName) Fields.Add(DlName);
        }

        public override string GetDescription() {
            if (_name == OzSmpp_DestFlagName.SmeAddress) return "SME Format Destination Address (Composite field).";
            else return "Distribution List Format Destination Address (Composite Field)";
        }
    }
}
