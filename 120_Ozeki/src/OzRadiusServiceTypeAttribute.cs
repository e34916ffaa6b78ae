/*
 * Types the Service-Type RADIUS attribute as a RadiusServiceType enum over the inherited integer
 * value, defaulting to Unknown. A stored number that matches no member is still cast to the enum.
 */
namespace Ozeki
{
    public class OzRadiusServiceTypeAttribute : OzRadiusIntegerAttribute
    {
        public OzRadiusServiceTypeAttribute() : this(RadiusServiceType.Unknown)
        {
        }

        public OzRadiusServiceTypeAttribute(RadiusServiceType value) : base(RadiusAttributeType.ServiceType, (uint)value)
        {
        }

        public RadiusServiceType Value
        {
            get
            {
                return (RadiusServiceType)BaseUintValue;
            }
            set
            {
                BaseUintValue = (uint)value;
            }
        }
    }
}
