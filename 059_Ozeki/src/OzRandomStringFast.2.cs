/*
 * Holds an unsigned value below 36^6 and formats it as exactly six base-36 characters, using 0-9
 * and then A-Z. CreateNew fills the value from a cryptographic random source.
 */
namespace Ozeki
{
	public struct OzRandomStringFast
	{
		private const uint MAX_VALUE = 2176782336u;

		private const int RADIX = 36;

		private uint m_val;

		public uint Value => m_val;

		public OzRandomStringFast(uint value)
		{
			if (value > MAX_VALUE)
			{
				value %= MAX_VALUE;
			}
			m_val = value;
		}

		public static OzRandomStringFast CreateNew()
		{
			byte[] bytes = new byte[4];
			using (System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
			{
				// GetNonZeroBytes makes all four bytes nonzero, so the value is never zero. Values
				// above MAX_VALUE are then reduced modulo it by the constructor.
				rng.GetNonZeroBytes(bytes);
			}
			uint value = global::System.BitConverter.ToUInt32(bytes, 0);
			return new OzRandomStringFast(value);
		}

		public override string ToString()
		{
			char[] digits = new char[6];
			// 60466176 is 36^5, the place value of the first of six digits. It is divided by RADIX
			// after each digit, so for example 37 gives "000011" and 10 gives "00000A".
			uint placeValue = 60466176u;
			uint rest = m_val;
			for (int i = 0; i < digits.Length; i++)
			{
				uint digit = rest / placeValue;
				rest -= digit * placeValue;
				if (digit <= 9)
				{
					digits[i] = (char)(48u + digit);
				}
				else
				{
					digit -= 10;
					digits[i] = (char)(65u + digit);
				}
				placeValue /= RADIX;
			}
			return new string(digits);
		}
	}
}
