/*
 * Base for RADIUS attributes that carry a 32-bit unsigned value. Enum-typed subclasses read and
 * write that value through BaseUintValue.
 */
namespace Ozeki
{
    public class OzRadiusIntegerAttribute : OzRadiusAttribute
    {
        public uint BaseUintValue { get; set; }

        public OzRadiusIntegerAttribute() : base(RadiusAttributeType.Unknown)
        {
        }

        public OzRadiusIntegerAttribute(RadiusAttributeType attributeType, uint value) : base(attributeType)
        {
            BaseUintValue = value;
        }

        protected override byte[] ValueToByteArray()
        {
            // The value is always serialized as four bytes, whatever its magnitude.
            return CyneTraStrings.GetBytes(BaseUintValue, 4);
        }
    }
}
