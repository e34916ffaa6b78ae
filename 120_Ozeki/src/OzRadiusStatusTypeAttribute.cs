/*
 * Types the Acct-Status-Type RADIUS attribute as a RadiusStatusType enum over the inherited
 * integer value, defaulting to Unknown. A stored number that matches no member is still cast to
 * the enum.
 */
namespace Ozeki
{
    public class OzRadiusStatusTypeAttribute : OzRadiusIntegerAttribute
    {
        public OzRadiusStatusTypeAttribute() : this(RadiusStatusType.Unknown)
        {
        }

        public OzRadiusStatusTypeAttribute(RadiusStatusType value) : base(RadiusAttributeType.AcctStatusType, (uint)value)
        {
        }

        public RadiusStatusType Value
        {
            get
            {
                return (RadiusStatusType)BaseUintValue;
            }
            set
            {
                BaseUintValue = (uint)value;
            }
        }
    }
}
