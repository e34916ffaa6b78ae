/*
 * Holds the SMPP interface_version byte as a VersionName. It can be built from a raw byte, an enum
 * value or a version string.
 */
namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("Interface version")]
    public class OzSmpp_InterfaceVersion : OzSmpp_PDUFieldEnum1Byte
    {
        public enum VersionName
        {
            [OzA_NiceTypeName("3.3")]
            Smpp3X3OrLower = 0x00,
            [OzA_NiceTypeName("3.4 (default)")]
            Smpp3X4 = 0x34,
            [OzA_NiceTypeName("5.0")]
            Smpp5X0 = 0x50,
            [OzA_NiceTypeName("Unknown")]
            Unknown = 0x51,
        }

        public new VersionName EValue {
            get {
                return (VersionName)base.EValue;
            }
            set {
                base.EValue = value;
            }
        }

        /// <summary>
        /// Unlike the other constructors, this one does not set PossibleValues.
        /// </summary>
        public OzSmpp_InterfaceVersion(byte value) { Value = value; }
        public OzSmpp_InterfaceVersion() {
            PossibleValues = typeof(VersionName);
        }

        public OzSmpp_InterfaceVersion(VersionName val) {
            PossibleValues = typeof(VersionName);
            EValue = val;
        }

        /// <summary>
        /// Only "3.3" and "5.0" are matched; every other string, including "3.4" and null, maps to
        /// Smpp3X4 (0x34).
        /// </summary>
        public OzSmpp_InterfaceVersion(string val) {
            PossibleValues = typeof(VersionName);
            switch (val) {
                case "3.3": EValue = VersionName.Smpp3X3OrLower; break;
                case "5.0": EValue = VersionName.Smpp5X0; break;
                default: EValue = VersionName.Smpp3X4; break;
            }
        }


        public override string GetDescription() {
            return "Identifies the version of the SMPP protocol supported by the ESME";
        }
    }
}
