/*
 * RADIUS attribute that keeps an IP address as text and converts it to address bytes only at
 * serialization.
 */
using System.Net;

namespace Ozeki
{
    public class OzRadiusIpAddressAttribute : OzRadiusAttribute
    {
        public string Value { get; set; }

        public OzRadiusIpAddressAttribute() : this(RadiusAttributeType.Unknown, IPAddress.Any)
        {
        }

        public OzRadiusIpAddressAttribute(RadiusAttributeType attributeType, IPAddress value) : base(attributeType)
        {
            Value = value.ToString();
        }

        public OzRadiusIpAddressAttribute(RadiusAttributeType attributeType, string value) : base(attributeType)
        {
            Value = value;
        }

        protected override byte[] ValueToByteArray()
        {
            // The constructors accept any string, and an invalid one throws here from
            // IPAddress.Parse. An IPv4 address yields 4 bytes and an IPv6 address yields 16.
            return IPAddress.Parse(Value).GetAddressBytes();
        }
    }
}
