/*
 * A value type that holds a number below 36^6 (2,176,782,336) and prints it as six base-36
 * characters, 0-9 then A-Z, most significant first. CreateNew seeds it from four non-zero
 * cryptographic random bytes, and the constructor reduces larger values modulo 36^6.
 */
using System;
using System.Security.Cryptography;

namespace Ozeki
{
    public struct OzRandomStringFast
    {
        const uint MAX_VALUE = 36u * 36 * 36 * 36 * 36 * 36;
        const uint RADIX = 36;

        uint m_val;

        public OzRandomStringFast(uint value)
        {
            if (value >= MAX_VALUE)
            {
                value = value % MAX_VALUE;
            }
            m_val = value;
        }

        public static OzRandomStringFast CreateNew()
        {
            var bytes = new byte[4];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetNonZeroBytes(bytes);
            }
            return new OzRandomStringFast(BitConverter.ToUInt32(bytes, 0));
        }

        public override String ToString()
        {
            uint v = m_val;
            char[] str = new char[6];
            // Starts at the place value 36^5 = 60,466,176 and divides by 36 at each step; for
            // example, 36 prints as '000010' and 35 as '00000Z'.
            uint cur = (uint)Math.Pow(RADIX, str.Length - 1);
            for (int i = 0; i < 6; i++)
            {
                uint curv = v / cur;
                v = v - curv * cur;
                if (curv <= 9)
                {
                    str[i] = (char)('0' + curv);
                }
                else
                {
                    curv = curv - 10;
                    str[i] = (char)('A' + curv);
                }
                cur /= RADIX;
            }
            return new String(str);
        }
        public uint Value { get { return m_val; } }
    }
}
