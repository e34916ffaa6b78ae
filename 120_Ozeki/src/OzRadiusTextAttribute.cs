/*
 * String attribute that serializes as UTF-8 instead of ASCII, so "é" becomes two bytes rather than
 * '?'. A null Value still yields null.
 */
using System.Text;

namespace Ozeki
{
    public class OzRadiusTextAttribute : OzRadiusStringAttribute
    {
        public OzRadiusTextAttribute()
        {
        }

        public OzRadiusTextAttribute(RadiusAttributeType attributeType, string value) : base(attributeType, value)
        {
        }

        protected override byte[] ValueToByteArray()
        {
            if (Value != null)
            {
                return Encoding.UTF8.GetBytes(Value);
            }
            return null;
        }
    }
}
