/*
 * Holds the replace_if_present flag as a Name, re-typing the base enum value.
 */
namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("Replace if present")]
    public class OzSmpp_ReplaceIfPresent : OzSmpp_PDUFieldEnum1Byte
    {
        public enum Name { DontReplace = 0x00, Replace = 0x01, Unknown = 0x02 }

        public new Name EValue {
            get {
                return (Name)base.EValue;
            }
            set {
                base.EValue = value;
            }
        }
        public OzSmpp_ReplaceIfPresent() {
            PossibleValues = typeof(Name);
        }
        /// <summary>
        /// Only the parameterless constructor assigns PossibleValues.
        /// </summary>
        public OzSmpp_ReplaceIfPresent(byte value) { Value = value; }
        public OzSmpp_ReplaceIfPresent(Name name) { EValue = name; }

        public override string GetDescription() {
            return "Flag indicating if delivered message should replace an existing message.";
        }
    }
}
