/*
 * RADIUS attribute carrying a string that is encoded as ASCII when serialized. A null Value
 * serializes to null rather than to an empty array.
 */
using System;
using System.Text;

namespace Ozeki
{
    [Serializable]
    public class OzRadiusStringAttribute : OzRadiusAttribute
    {
        public OzRadiusStringAttribute() : this(null)
        {
        }

        public OzRadiusStringAttribute(string value) : this(RadiusAttributeType.Unknown, value)
        {
        }

        public OzRadiusStringAttribute(RadiusAttributeType attributeType, string value) : base(attributeType)
        {
            Value = value;
        }

        protected override byte[] ValueToByteArray()
        {
            if (Value != null)
            {
                // ASCII encoding replaces each non-ASCII character with '?', so text that may
                // contain such characters belongs in OzRadiusTextAttribute.
                return Encoding.ASCII.GetBytes(Value);
            }
            return null;
        }

        public string Value { get; set; }
    }
}
