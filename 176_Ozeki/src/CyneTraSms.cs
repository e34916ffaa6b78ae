using System.Text;

namespace Ozeki
{
    /// <summary>
    /// SMS PDU field helpers.
    /// </summary>
    public static class CyneTraSms
    {
        /// <summary>
        /// Reads a GSM 03.40 address: the type byte (0x91: international, '+' in front) and the
        /// digits in swapped semi-octets, the F padding dropped. numberLength is the number of
        /// digits (TP-OA/TP-DA form, the segment then holds the type and ceil(n/2) bytes) or the
        /// number of bytes of the segment (SMSC form). 04 91 63 02 with 4 digits gives "+3620".
        /// </summary>
        public static string DecodePhoneNumber(int numberLength, string segment)
        {
            if (string.IsNullOrEmpty(segment))
                return string.Empty;
            var sb = new StringBuilder();
            if ((segment[0] & 0xF0) == 0x90)
                sb.Append('+');
            int prefix = sb.Length;
            for (int i = 1; i < segment.Length; i++)
            {
                int b = segment[i] & 0xFF;
                int low = b & 0x0F, high = b >> 4;
                if (low <= 9) sb.Append((char)('0' + low));
                if (high <= 9) sb.Append((char)('0' + high));
            }
            bool digitCount = segment.Length != numberLength;
            if (digitCount && numberLength >= 0 && sb.Length - prefix > numberLength)
                sb.Length = prefix + numberLength;
            return sb.ToString();
        }
    }
}
