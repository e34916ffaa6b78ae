namespace ozEncoding
{
	using System.Collections;
	using System.Text;

	/// <summary>
	/// Same structure and rules as the GSM 7-bit converter, but over a different code table.
	/// Several codes are missing or moved: 36 and 64 have no entry, and '@' takes code 64.
	/// </summary>
	public sealed class ozIA5_AOEncoding : ozEncoding
	{

		// A lossless one:
		private static Hashtable EncodeCharLossless = new Hashtable();

		// A lossy one:
		private static Hashtable EncodeCharTransform = new Hashtable();

		// One direction:
		private static Hashtable DecodeChar = new Hashtable();
		// Static constructor to set up our encoding table:

		static ozIA5_AOEncoding()
		{
			// This is a formal mapping as taken from ETSI_TS_123_038.pdf

			DecodeChar.Add( '@', '@' );
			// Keys are boxed chars for single codes and two-char strings for escape pairs. A char
			// never equals a string, so both kinds coexist in one Hashtable without clashing.
			DecodeChar.Add( (char)1, '£' );
			DecodeChar.Add( (char)2, '¤' );
			DecodeChar.Add( (char)3, '¥' );
			DecodeChar.Add( (char)4, 'è' );
			DecodeChar.Add( (char)5, 'é' );
			DecodeChar.Add( (char)6, 'ù' );
			DecodeChar.Add( (char)7, 'ì' );
			DecodeChar.Add( (char)8 , 'ò' );
			DecodeChar.Add( (char)9 , 'ç' );
			DecodeChar.Add( (char)10, '\n' );
			DecodeChar.Add( (char)11, 'Ø' );
			DecodeChar.Add( (char)12, 'ø' );
			DecodeChar.Add( (char)13, '\r' );
			DecodeChar.Add( (char)14, 'Å' );
			DecodeChar.Add( (char)15, 'å' );	
			DecodeChar.Add( (char)16, 'Δ' );
			DecodeChar.Add( (char)17, '_' );	
			DecodeChar.Add( (char)18, 'Φ' );
			DecodeChar.Add( (char)19, 'Γ' );		
			DecodeChar.Add( (char)20, 'Λ' );		
			DecodeChar.Add( (char)21, 'Ω' );		
			DecodeChar.Add( (char)22, 'Π' );		
			DecodeChar.Add( (char)23, 'Ψ' );		
			DecodeChar.Add( (char)24, 'Σ' );		
			DecodeChar.Add( (char)25, 'Θ' );	
			DecodeChar.Add( (char)26, 'Ξ' );		

			// Above here, we need escaping, using "Escapee" character 27
			DecodeChar.Add( (char)27, '\xA0' );
			// Escape entries are code 27 plus a second code. Decode looks them up first, so 27
			// then '(' yields '{'.
			DecodeChar.Add( (char)27 + "" + '\n', (char)12 ); // Actually not blank but a vertical line in entry boxes etc.
			DecodeChar.Add( (char)27 + "" + (char)20, '^' );
			DecodeChar.Add( (char)27 + "" + '(', '{' );
			DecodeChar.Add( (char)27 + "" + ')', '}' );
			DecodeChar.Add( (char)27 + "" + '/', '\\' );
			DecodeChar.Add( (char)27 + "" + '<', '[' );
			DecodeChar.Add( (char)27 + "" + '=', '~' );
			DecodeChar.Add( (char)27 + "" + '>', ']' );
			DecodeChar.Add( (char)27 + "" + '@', '|' );
			DecodeChar.Add( (char)27 + "" + 'e', '€' );

			DecodeChar.Add( (char)28, 'Æ' );	
			DecodeChar.Add( (char)29, 'æ' );	
			// Code 126 decodes to 'ß' here, and 'ñ' sits at code 30. Each Unicode value still
			// appears only once, which the reverse table built below depends on.
			DecodeChar.Add( '~', 'ß' );	
			DecodeChar.Add( (char)31, 'É' );	

			DecodeChar.Add( (char)32, ' ' );	
			DecodeChar.Add( (char)33, '!' );	
			DecodeChar.Add( (char)34, '"' );	
			DecodeChar.Add( (char)35, '#' );	
			DecodeChar.Add( (char)37, '%' );	
			DecodeChar.Add( (char)38, '&' );	
			DecodeChar.Add( (char)39, '\'' );	
			DecodeChar.Add( (char)40, '(' );	
			DecodeChar.Add( (char)41, ')' );	
			DecodeChar.Add( (char)42, '*' );	
			DecodeChar.Add( (char)43, '+' );	
			DecodeChar.Add( (char)44, ',' );	
			DecodeChar.Add( (char)45, '-' );	
			DecodeChar.Add( (char)46, '.' );
			DecodeChar.Add( (char)47, '/' );	
			DecodeChar.Add( (char)48, '0' );	
			DecodeChar.Add( (char)49, '1' );	
			DecodeChar.Add( (char)50, '2' );	
			DecodeChar.Add( (char)51, '3' );	
			DecodeChar.Add( (char)52, '4' );	
			DecodeChar.Add( (char)53, '5' );	
			DecodeChar.Add( (char)54, '6' );	
			DecodeChar.Add( (char)55, '7' );	
			DecodeChar.Add( (char)56, '8' );	
			DecodeChar.Add( (char)57, '9' );
			DecodeChar.Add( (char)58, ':' );	
			DecodeChar.Add( (char)59, ';' );	
			DecodeChar.Add( (char)60, '<' );	
			DecodeChar.Add( (char)61, '=' );	
			DecodeChar.Add( (char)62, '>' );	
			DecodeChar.Add( (char)63, '?' );	

			// Code 64 is deliberately absent from this run. It is already keyed by '@' at the top,
			// and a second Add of the same key would throw during static construction.
			DecodeChar.Add( (char)65, 'A' );	
			DecodeChar.Add( (char)66, 'B' );	
			DecodeChar.Add( (char)67, 'C' );	
			DecodeChar.Add( (char)68, 'D' );	
			DecodeChar.Add( (char)69, 'E' );	
			DecodeChar.Add( (char)70, 'F' );	
			DecodeChar.Add( (char)71, 'G' );	
			DecodeChar.Add( (char)72, 'H' );
            DecodeChar.Add( (char)73, 'I' );	
			DecodeChar.Add( (char)74, 'J' );	
			DecodeChar.Add( (char)75, 'K' );	
			DecodeChar.Add( (char)76, 'L' );	
			DecodeChar.Add( (char)77, 'M' );
			DecodeChar.Add( (char)78, 'N' );	
			DecodeChar.Add( (char)79, 'O' );	
			DecodeChar.Add( (char)80, 'P' );	
			DecodeChar.Add( (char)81, 'Q' );	
			DecodeChar.Add( (char)82, 'R' );	
			DecodeChar.Add( (char)83, 'S' );	
			DecodeChar.Add( (char)84, 'T' );	
			DecodeChar.Add( (char)85, 'U' );
			DecodeChar.Add( (char)86, 'V' );	
			DecodeChar.Add( (char)87, 'W' );	
			DecodeChar.Add( (char)88, 'X' );	
			DecodeChar.Add( (char)89, 'Y' );	
			DecodeChar.Add( (char)90, 'Z' );	
			DecodeChar.Add( (char)91, 'Ä' );	
			DecodeChar.Add( (char)92, 'Ö' );	
			// Codes 93 to 95 are not in numeric order. The Hashtable ignores insertion order, so
			// only the key-to-value pairs matter.
			DecodeChar.Add( (char)95, 'Ñ' );	
			DecodeChar.Add( (char)93, 'Ü' );	
			DecodeChar.Add( (char)94, '§' );	
			DecodeChar.Add( (char)96, '¿' );	
			DecodeChar.Add( (char)97, 'a' );
			DecodeChar.Add( (char)98, 'b' );
			DecodeChar.Add( (char)99, 'c' );		
			DecodeChar.Add( (char)100, 'd' );		
			DecodeChar.Add( (char)101, 'e' );		
			DecodeChar.Add( (char)102, 'f' );		
			DecodeChar.Add( (char)103, 'g' );		
			DecodeChar.Add( (char)104, 'h' );	
			DecodeChar.Add( (char)105, 'i' );			
			DecodeChar.Add( (char)106, 'j' );		
			DecodeChar.Add( (char)107, 'k' );		
			DecodeChar.Add( (char)108, 'l' );		
			DecodeChar.Add( (char)109, 'm' );	
			DecodeChar.Add( (char)110, 'n' );	
			DecodeChar.Add( (char)111, 'o' );	
			DecodeChar.Add( (char)112, 'p' );	
			DecodeChar.Add( (char)113, 'q' );	
			DecodeChar.Add( (char)114, 'r' );	
			DecodeChar.Add( (char)115, 's' );	
			DecodeChar.Add( (char)116, 't' );	
			DecodeChar.Add( (char)117, 'u' );		
			DecodeChar.Add( (char)118, 'v' );	
			DecodeChar.Add( (char)119, 'w' );	
			DecodeChar.Add( (char)120, 'x' );	
			DecodeChar.Add( (char)121, 'y' );	
			DecodeChar.Add( (char)122, 'z' );	
			DecodeChar.Add( (char)123, 'ä' );	
			DecodeChar.Add( (char)124, 'ö' );	
			DecodeChar.Add( (char)(30), 'ñ' );	
			DecodeChar.Add( (char)125, 'ü' );	
			DecodeChar.Add( (char)127, 'à' );
			// Code 161 is outside the 7-bit range. The reverse table therefore encodes '¡' to code
			// 161.
			DecodeChar.Add( (char)(33+128), '¡' );

			// Now, we need a lossless encoding table:

			foreach(object c in DecodeChar.Keys)
			{
				// Builds the reverse map. Escape-pair keys become two-char string values, so those
				// characters encode to two codes. Any repeated Unicode value would make Add throw
				// and stop the type from loading.
				EncodeCharLossless.Add( DecodeChar[c], c );
			}

			// Add overlapping characters.

			EncodeCharLossless.Add( 'Ç', (char)9 );

			// Now, we need a lossy encoding table
			// Lossy transformations are ones which, produce a visibly different output to the image we have, but can
			// still be represented in this alphabet.
        
			EncodeCharTransform.Add( 'Ô', '\\' );
			EncodeCharTransform.Add( 'Õ', '\\' );

			EncodeCharTransform.Add( 'Ò', (char)8 );
			EncodeCharTransform.Add( 'Ó', (char)8 );
			EncodeCharTransform.Add( 'Ù', (char)6 );
			EncodeCharTransform.Add( 'Ú', (char)6 );
			// For these lookalike characters the target code differs from the GSM table.
			EncodeCharTransform.Add( 'Û', ']' );
			EncodeCharTransform.Add( 'Ü', ']' );
			EncodeCharTransform.Add( 'á', (char)127 );
			EncodeCharTransform.Add( 'â', (char)127 );
			EncodeCharTransform.Add( 'ã', (char)127 );
			EncodeCharTransform.Add( 'í', (char)7 );
			EncodeCharTransform.Add( 'î', (char)7 );
			EncodeCharTransform.Add( 'ï', (char)7 );
			EncodeCharTransform.Add( 'ò', (char)8 );
			EncodeCharTransform.Add( 'ó', (char)8 );
			EncodeCharTransform.Add( 'ô', '|' );
			EncodeCharTransform.Add( 'õ', '|' );
			EncodeCharTransform.Add( 'ú', (char)6 );
			EncodeCharTransform.Add( 'û', '}' );
			EncodeCharTransform.Add( 'ő', '|' );
			EncodeCharTransform.Add( 'Ő', '\\' );
			EncodeCharTransform.Add( 'Ű', ']' );
			EncodeCharTransform.Add( 'ű', '}' );
			EncodeCharTransform.Add( 'È', (char)31 );
			EncodeCharTransform.Add( 'Ì', (char)7 );
			EncodeCharTransform.Add( 'Í', (char)7 );
			EncodeCharTransform.Add( 'À', (char)14 );
			EncodeCharTransform.Add( 'Á', (char)14 );
		}

		/// <summary>
		/// Encode a string consisting of 16 bit Unicode characters into a string representing SMS characters in this
		/// alphabet.  Returns a string with characters as being the alphabet characters (actual numeric values), not
		/// their representation in a particular character set - thus, if you want actual bytes you will need to do a conversion on the output.
		/// The second parameter contains an indication of the degree to which the string could be encoded - i.e. if it was lossless,
		/// transforms with a loss of quality happened, or chars that couldn't be encoded at all.  If you receive ALLACCEPTEDWITHTRANSFORMATIONS,
        /// there are quite possibly enough characters that are lossless in the string that you should be sending them through this alphabet instead of a
		/// less expressive one.
		/// </summary>
		public override string GetEncodedString(string instr, out int encodingResult)
		{
			encodingResult = ENCODING_RESULT_ALLACCEPTED;
			StringBuilder sb = new StringBuilder();
			for (int x = 0; x < instr.Length; x++)
			{
				// The exact mapping is preferred over a lookalike, so a character in both tables
				// encodes without lowering the result.
				if (EncodeCharLossless[instr[x]] != null)
				{
					sb.Append(EncodeCharLossless[instr[x]]);
				}
				else if (EncodeCharTransform[instr[x]] != null)
				{
					// Only ALLACCEPTED is downgraded here, so an earlier SOMENOTACCEPTED is kept.
					if (encodingResult == ENCODING_RESULT_ALLACCEPTED)
						encodingResult = ENCODING_RESULT_ALLACCEPTEDWITHTRANSFORMATIONS;
					sb.Append((char)EncodeCharTransform[instr[x]]);
				}
				else
				{
					encodingResult = ENCODING_RESULT_SOMENOTACCEPTED;
					// An unknown character becomes code 63, which this table decodes as '?'.
					sb.Append((char)63 /*'?'*/ );
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Decode a string consisting of SMS characters in this alphabet into a string of 16 bit unicode characters (also a .NET string)
		/// representing the same characters in their original encoding.  The input string should contain characters as their numeric
		/// SMS alphabet value, NOT as a character in some byte image containing that value.  This means that if you have some bytes
		/// from a SMS message encoded in this alphabet, you will have to decode them into a string by implicitly widening them to char values.
		/// The encodingResult parameter returns whether or not you will receive ALLACCEPTED (input was all valid characters that are in the alphabet),
		/// or SOMENOTACCEPTED (a character with a invalid alphabet index was encountered)
		/// </summary>
		public override string GetDecodedString(string instr, out int encodingResult)
		{
			encodingResult = ENCODING_RESULT_ALLACCEPTED;

			StringBuilder sb = new StringBuilder();
			for (int x = 0; x < instr.Length; x++)
			{
				// First check for an escape character:


				if( (x < instr.Length - 1) && DecodeChar[(instr[x] + "" + instr[x+1])] != null  )
				{
					sb.Append(DecodeChar[instr[x] + "" + instr[x+1]]);
					// Consumes the second code of the escape pair.
					++x;
					continue;
				}
			
				if (DecodeChar[instr[x]] != null)
				{
					sb.Append(DecodeChar[instr[x]]);
				}
				else
				{
					// Codes without an entry, such as 36 or 64, each become '?'. They mark the
					// result SOMENOTACCEPTED, but decoding goes on.
					encodingResult = ENCODING_RESULT_SOMENOTACCEPTED;
					sb.Append('?');
				}
			}
			return sb.ToString();
		}




	}
}
