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
			byte[] array = new byte[4];
			using (System.Security.Cryptography.RNGCryptoServiceProvider rNGCryptoServiceProvider = new System.Security.Cryptography.RNGCryptoServiceProvider())
			{
				rNGCryptoServiceProvider.GetNonZeroBytes(array);
			}
			uint value = global::System.BitConverter.ToUInt32(array, 0);
			return new OzRandomStringFast(value);
		}

		public override string ToString()
		{
			char[] array = new char[6];
			uint num = 60466176u;
			uint num2 = m_val;
			for (int i = 0; i < array.Length; i++)
			{
				uint num3 = num2 / num;
				num2 -= num3 * num;
				if (num3 <= 9)
				{
					array[i] = (char)(48u + num3);
				}
				else
				{
					num3 -= 10;
					array[i] = (char)(65u + num3);
				}
				num /= RADIX;
			}
			return new string(array);
		}
	}
}
