/*
 * Holds the validity period as a raw string; the time format is not checked here.
 */
namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("Validity period")]
    public class OzSmpp_ValidityPeriod : OzSmpp_PDUFieldString
    {
        public OzSmpp_ValidityPeriod() { }
        public OzSmpp_ValidityPeriod(string value) { Value = value; }

        public override string GetDescription() {
            return "The validity period of this message.  This field is only applicable if this short message is being forwarded to another MC. In this case it specifies how long the receiving MC should retain the SM and continue trying to deliver it.  Set to NULL if the current validity period is unavailable. ";
        }

        /// <summary>
        /// Returns the base string encoding unchanged.
        /// </summary>
        public override byte[] Encode() {
            return base.Encode();
        }
    }
}
