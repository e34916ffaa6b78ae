namespace ozEncoding
{
	using System.Collections;
	using System.Text;

	/// <summary>
	/// Converts between Unicode text and the GSM 7-bit default alphabet (GSM 03.38) using three lookup tables built once in the
	/// static constructor. Each alphabet character is carried as a char whose numeric value is its
	/// code.
	/// </summary>
	public sealed class ozGSM7bitEncoding : ozEncoding
	{
			
		// A lossless one:
		private static Hashtable EncodeCharLossless = new Hashtable();

		// A lossy one:
		private static Hashtable EncodeCharTransform = new Hashtable();

		// One direction:
		private static Hashtable DecodeChar = new Hashtable();
		// Static constructor to set up our encoding table:

		static ozGSM7bitEncoding()
		{
			// This is a formal mapping as taken from ETSI_TS_123_038.pdf

			DecodeChar.Add( (char)0, '@' );
			// DecodeChar maps a code to its Unicode character. Keys are boxed chars for single
			// codes and two-char strings for escape pairs. A char key and a string key never match
			// each other, so both kinds can share the table.
			DecodeChar.Add( (char)1, '£' );
			DecodeChar.Add( (char)2, '$' );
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
			// Each escape entry is keyed by the escape code 27 followed by a second code. Decode
			// tests these pairs before single codes, so 27 then 'e' yields '€' rather than '\xA0'
			// followed by 'e'.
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
			DecodeChar.Add( (char)30, 'ß' );	
			DecodeChar.Add( (char)31, 'É' );	

			DecodeChar.Add( (char)32, ' ' );	
			DecodeChar.Add( (char)33, '!' );	
			DecodeChar.Add( (char)34, '"' );	
			DecodeChar.Add( (char)35, '#' );	
			DecodeChar.Add( (char)36, '¤' );	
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
			DecodeChar.Add( (char)64, '¡' );	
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
			DecodeChar.Add( (char)93, 'Ñ' );	
			DecodeChar.Add( (char)94, 'Ü' );	
			DecodeChar.Add( (char)95, '§' );	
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
			DecodeChar.Add( (char)125, 'ñ' );	
			DecodeChar.Add( (char)126, 'ü' );	
			DecodeChar.Add( (char)127, 'à' );


			// Now, we need a lossless encoding table,
            
			foreach(object c in DecodeChar.Keys)
			{
				// Reverses every decode entry. Escape pairs therefore encode to a two-char string,
				// for example '€' becomes 27 then 'e'. Because Hashtable.Add throws on a duplicate
				// key, two decode entries with the same Unicode value would stop the type from
				// loading.
				EncodeCharLossless.Add( DecodeChar[c], c );
			}

			// Add overlapping characters.

			EncodeCharLossless.Add( 'Ç', (char)9 );
			// These entries let lookalike characters encode exactly. For example, Greek capital
			// Alpha encodes to code 65, the same code as Latin 'A'. Decoding 65 gives back Latin
			// 'A'.
			EncodeCharLossless.Add( 'Α', (char)65 );
			EncodeCharLossless.Add( 'Β', (char)66 );
			EncodeCharLossless.Add( 'Ε', (char)69 );
			EncodeCharLossless.Add( 'Η', (char)72 );
			EncodeCharLossless.Add( 'Ι', (char)73 );
			EncodeCharLossless.Add( 'Κ', (char)75 );
			EncodeCharLossless.Add( 'Μ', (char)77 );
			EncodeCharLossless.Add( 'Ν', (char)78 );
			EncodeCharLossless.Add( 'Ο', (char)79 );
			EncodeCharLossless.Add( 'Ρ', (char)80 );
			EncodeCharLossless.Add( 'Τ', (char)84 );
			EncodeCharLossless.Add( 'Υ', (char)89 );
			EncodeCharLossless.Add( 'Χ', (char)88 );
			EncodeCharLossless.Add( 'Ζ', (char)90 );


			// Lossy transformations are ones which produce a visibly different output to the image we have, but can
			// still be represented in this alphabet.
        
			EncodeCharTransform.Add( 'Ô', '\\' );
			// Each Unicode character maps to a near lookalike. When the target has no single code,
			// as with '\\', the value is the Unicode character. The value is then appended as-is
			// rather than as its escape pair.
			EncodeCharTransform.Add( 'Õ', '\\' );
			EncodeCharTransform.Add( 'Ò', (char)8 );
			EncodeCharTransform.Add( 'Ó', (char)8 );
			EncodeCharTransform.Add( 'Ù', (char)6 );
			EncodeCharTransform.Add( 'Ú', (char)6 );
			EncodeCharTransform.Add( 'Û', '^' );
			EncodeCharTransform.Add( 'Ü', '^' );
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
			EncodeCharTransform.Add( 'û', '~' );
			EncodeCharTransform.Add( 'ő', '|' );
			EncodeCharTransform.Add( 'Ő', '\\' );
			EncodeCharTransform.Add( 'Ű', '^' );
			EncodeCharTransform.Add( 'ű', '~' );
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
			// The result starts as ALLACCEPTED and can only get worse. A transformation lowers it
			// only from ALLACCEPTED, and SOMENOTACCEPTED is never raised again. An empty input
			// returns an empty string with ALLACCEPTED, and a null input throws.
			encodingResult = ENCODING_RESULT_ALLACCEPTED;
			StringBuilder sb = new StringBuilder();
			for (int x = 0; x < instr.Length; x++)
			{
				// The lossless table is checked first, so a character present in both tables
				// always takes its exact code.
				if (EncodeCharLossless[instr[x]] != null)
				{
					// Appends the stored object. For an escape pair this is a two-char string, so
					// the output can be longer than the input.
					sb.Append(EncodeCharLossless[instr[x]]);
				}
				else if (EncodeCharTransform[instr[x]] != null)
				{
					if (encodingResult == ENCODING_RESULT_ALLACCEPTED)
						encodingResult = ENCODING_RESULT_ALLACCEPTEDWITHTRANSFORMATIONS;
					sb.Append((char)EncodeCharTransform[instr[x]]);
				}
				else
				{
					encodingResult = ENCODING_RESULT_SOMENOTACCEPTED;
					// Any character in neither table becomes code 63, which decodes back to '?'.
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
				if ( (x < instr.Length - 1) && DecodeChar[(instr[x] + "" + instr[x+1])] != null  )
				{
					sb.Append(DecodeChar[instr[x] + "" + instr[x+1]]);
					// Skips the second code of the pair, because the loop increment moves past the
					// first.
					++x;
					continue;
				}

				// A lone 27 with no valid follower falls through to here and decodes to '\xA0'.
				if (DecodeChar[instr[x]] != null)
				{
					sb.Append(DecodeChar[instr[x]]);
				}
				else
				{
					// A code with no entry, including any value of 128 or more, marks the whole
					// result SOMENOTACCEPTED and becomes '?'. Decoding continues with the next
					// code.
					encodingResult = ENCODING_RESULT_SOMENOTACCEPTED;
					sb.Append('?');
				}
			}
			return sb.ToString();
		}
	}
}
