using System;

namespace Ozeki
{
    /// <summary>
    /// One attribute of a RADIUS packet: type, length and value (RFC 2865 5). Subclasses encode
    /// their value; an attribute read from the wire keeps its raw bytes.
    /// </summary>
    [Serializable]
    public class OzRadiusAttribute
    {
        public RadiusAttributeType Type { get; set; }

        /// <summary>
        /// The value as received, for attributes parsed from a packet.
        /// </summary>
        public byte[] RawValue { get; set; }

        public OzRadiusAttribute(RadiusAttributeType attributeType)
        {
            Type = attributeType;
        }

        protected virtual byte[] ValueToByteArray()
        {
            return RawValue;
        }

        /// <summary>
        /// Type, length and value as sent on the wire.
        /// </summary>
        public byte[] ToByteArray()
        {
            byte[] value = ValueToByteArray() ?? new byte[0];
            if (value.Length > 253)
                throw new InvalidOperationException("RADIUS attribute " + Type + " is longer than 253 bytes.");
            byte[] result = new byte[value.Length + 2];
            result[0] = (byte)Type;
            result[1] = (byte)result.Length;
            Buffer.BlockCopy(value, 0, result, 2, value.Length);
            return result;
        }

        /// <summary>
        /// The value as text, for the text attributes of an answer (such as Reply-Message).
        /// </summary>
        public override string ToString()
        {
            byte[] value = ValueToByteArray();
            return Type + "=" + (value == null ? "" : System.Text.Encoding.UTF8.GetString(value));
        }
    }
}
