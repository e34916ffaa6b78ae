/*
 * Types the Acct-Authentic RADIUS attribute as a RadiusAuthenticationType enum over the inherited
 * integer value, defaulting to Unknown. Setting Value changes the same number that gets
 * serialized.
 */
namespace Ozeki
{
    public class OzRadiusAuthenticationTypeAttribute : OzRadiusIntegerAttribute
    {
        public OzRadiusAuthenticationTypeAttribute() : this(RadiusAuthenticationType.Unknown)
        {
        }

        public OzRadiusAuthenticationTypeAttribute(RadiusAuthenticationType value) : base(RadiusAttributeType.AcctAuthentic, (uint)value)
        {
        }

        public RadiusAuthenticationType Value
        {
            get
            {
                return (RadiusAuthenticationType)BaseUintValue;
            }
            set
            {
                BaseUintValue = (uint)value;
            }
        }
    }
}
