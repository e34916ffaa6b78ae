/*
 * Types the NAS-Port-Type RADIUS attribute as a RadiusNasPortType enum stored in the inherited
 * 32-bit integer value. The parameterless constructor uses Async.
 */
namespace Ozeki
{
    public class NasPortTypeAttribute : OzRadiusIntegerAttribute
    {
        public NasPortTypeAttribute() : this(RadiusNasPortType.Async)
        {
        }

        public NasPortTypeAttribute(RadiusNasPortType value) : base(RadiusAttributeType.NasPortType, (uint)value)
        {
        }

        public RadiusNasPortType Value
        {
            get
            {
                return (RadiusNasPortType)BaseUintValue;
            }
            set
            {
                BaseUintValue = (uint)value;
            }
        }
    }
}
