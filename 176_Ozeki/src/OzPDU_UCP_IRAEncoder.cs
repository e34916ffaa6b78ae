/*
 * Converts text and bytes to and from strings with two uppercase hex digits per character, the IRA
 * form. The text pair runs through the GSM 7 bit encoder on the way out and its decoder on the way
 * in. The byte and string-data pairs map each byte or char directly, with no character table.
 * Every decoder needs an even-length input.
 */
using System;
using System.Text;
using System.Globalization;

namespace Ozeki
{
	/// <summary>
	/// Converts to and from the IRA hexadecimal representation used in UCP messages.
	/// </summary>
	public static class OzPDU_UCP_IRAEncoder
	{
		#region Member functions of the class (general, private, protected, public, static)
		/// <summary>
		/// Each GSM code becomes two hex digits, and extension characters take two codes, so 'A'
		/// gives "41" and '{' gives "1B28".
		/// </summary>
		public static string EncodeToIRA(string instr)
		{
			StringBuilder returnvalue = new StringBuilder();
			foreach(char c in OzPDU_UCP_Gsm7Encoder.GetEncodedString(instr).ToCharArray())
			{
				returnvalue.Append(( Convert.ToInt32(c)).ToString("X2").Substring(0,2));
			}
			return returnvalue.ToString();
		}
		public static string DecodeFromIRA (string instr)
		{
			StringBuilder returnvalue = new StringBuilder();
			// Odd length returns the literal text "ERROR!" rather than null, unlike the other
			// decoders.
			if (instr.Length % 2 != 0)
			{
				return "ERROR!";
			}
			for (int i = 0; i < instr.Length; i+=2)
			{
				returnvalue.Append(( char)(byte.Parse(instr.Substring(i,1)+instr.Substring(i+1,1), NumberStyles.HexNumber)));
			}
			return OzPDU_UCP_Gsm7Encoder.GetDecodedString(returnvalue.ToString());
		}
		public static string EncodeByteDataToIRA(byte[] inbytes)
		{
			StringBuilder returnvalue = new StringBuilder();
			foreach(byte c in inbytes)
			{
				returnvalue.Append((c).ToString("X2"));
			}
			return returnvalue.ToString();
		}
		public static byte[] DecodeByteDataFromIRA (string instr)
		{
			if (instr.Length % 2 != 0)
			{
				return null;
			}
			byte[] returnvalue = new byte[instr.Length / 2];
			for (int i = 0; i < instr.Length; i+=2)
			{
				returnvalue[i/2] = byte.Parse(instr.Substring(i,1)+instr.Substring(i+1,1), NumberStyles.HexNumber);
			}
			return returnvalue;
		}
		public static string EncodeStringDataToIRA(string instr)
		{
			StringBuilder returnvalue = new StringBuilder(instr.Length*2);
			foreach(char ch in instr)
			{
				// Only the low byte of each char is kept, so U+0150 becomes "50".
				String hv = ((byte)(ch & 0xff)).ToString("X2");
				returnvalue.Append(hv);
			}
			return returnvalue.ToString();
		}
		public static string DecodeStringDataFromIRA(string instr)
		{
			if (instr.Length % 2 != 0)
			{
				return null;
			}
			StringBuilder returnvalue = new StringBuilder(instr.Length/2);
			for (int i = 0; i < instr.Length; i+=2)
			{
				returnvalue.Append((char)(byte.Parse(instr.Substring(i,1)+instr.Substring(i+1,1), NumberStyles.HexNumber)));
			}
			return returnvalue.ToString();
		}
		#endregion
	}
}
