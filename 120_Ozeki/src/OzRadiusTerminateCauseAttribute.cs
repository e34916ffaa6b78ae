/*
 * Types the Acct-Terminate-Cause RADIUS attribute as a RadiusTerminateCauseType enum over the
 * inherited integer value. The parameterless constructor uses Unknown, and setting Value changes
 * the number that gets serialized.
 */
namespace Ozeki
{
    public class OzRadiusTerminateCauseAttribute : OzRadiusIntegerAttribute
    {
        public OzRadiusTerminateCauseAttribute() : this(RadiusTerminateCauseType.Unknown)
        {
        }

        public OzRadiusTerminateCauseAttribute(RadiusTerminateCauseType value) : base(RadiusAttributeType.AcctTerminateCause, (uint)value)
        {
        }

        public RadiusTerminateCauseType Value
        {
            get
            {
                return (RadiusTerminateCauseType)BaseUintValue;
            }
            set
            {
                BaseUintValue = (uint)value;
            }
        }
    }
}
