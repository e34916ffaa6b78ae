namespace ozEncoding
{
	using System.Text;

	/// <summary>
	/// IRA, the International Reference Alphabet (ITU-T T.50): the 7-bit codes 0-127, the same as
	/// US-ASCII. Characters outside it become '?' and set ENCODING_RESULT_SOMENOTACCEPTED.
	/// </summary>
	public sealed class ozIRAEncoding : ozEncoding
	{
		public override string GetEncodedString(string instr, out int encodingResult)
		{
			return Map(instr, out encodingResult);
		}

		public override string GetDecodedString(string instr, out int encodingResult)
		{
			return Map(instr, out encodingResult);
		}

		private static string Map(string instr, out int encodingResult)
		{
			encodingResult = ENCODING_RESULT_ALLACCEPTED;
			StringBuilder sb = new StringBuilder(instr.Length);
			foreach (char c in instr)
			{
				if (c < 128)
				{
					sb.Append(c);
				}
				else
				{
					encodingResult = ENCODING_RESULT_SOMENOTACCEPTED;
					sb.Append('?');
				}
			}
			return sb.ToString();
		}
	}
}
