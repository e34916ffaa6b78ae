using System.Text;
using System.Collections;
namespace Ozeki
{
	/// <summary>
	/// Converts text to and from the GSM 7 bit default alphabet (GSM 03.38) character representation used in UCP messages.
	/// Characters that have no exact GSM equivalent are replaced by a similar character, or by '?' if none is found.
	/// Characters of the extension table are represented by an escape sequence (0x1B followed by the character code).
	/// </summary>
	public static class OzPDU_UCP_Gsm7Encoder
	{
		#region Member variables of the class
		// Encoding specific result code start.
		public const int ENCODING_RESULT_ERROR							= -1;
		/// <summary>
		/// The result codes are ordered by severity; GetEncodedString only ever raises the value
		/// while walking the input, so the final code reports the worst case met.
		/// </summary>
		public const int ENCODING_RESULT_ALLACCEPTED					= 0;
		public const int	ENCODING_RESULT_ALLACCEPTEDWITHTRANSFORMATIONS	= 1;
		// Some characters could not be mapped to a GSM 03.38 character and were substituted with the default character ('?').
		public const int	ENCODING_RESULT_SOMENOTACCEPTED					= 2;
		// Encoding specific result code end.
		private static Hashtable EncodeCharLossless;
		/// <summary>
		/// Maps characters that have no GSM equivalent to a near one, and using it raises the
		/// result code to ENCODING_RESULT_ALLACCEPTEDWITHTRANSFORMATIONS.
		/// </summary>
		private static Hashtable EncodeCharTransform;
		/// <summary>
		/// Keys are either a single char or a two-character string of 0x1B plus a code; a boxed
		/// char and a string never compare equal, so both kinds of key live side by side without
		/// colliding.
		/// </summary>
		private static Hashtable DecodeChar;
		static OzPDU_UCP_Gsm7Encoder()
		{
			EncodeCharLossless		= new Hashtable();
			EncodeCharTransform		= new Hashtable();
			DecodeChar				= new Hashtable();

			// GSM 0338
			DecodeChar.Add('\x0000','@');
			DecodeChar.Add('\x0001','£');
			DecodeChar.Add('\x0002','$');
			DecodeChar.Add('\x0003','¥');
			DecodeChar.Add('\x0004','è');
			DecodeChar.Add('\x0005','é');
			DecodeChar.Add('\x0006','ù');
			DecodeChar.Add('\x0007','ì');
			DecodeChar.Add('\x0008','ò');
			DecodeChar.Add('\x0009','ç');
			DecodeChar.Add('\x000A','\n');
			DecodeChar.Add('\x000B','Ø');
			DecodeChar.Add('\x000C','ø');
			DecodeChar.Add('\x000D','\r');
			DecodeChar.Add('\x000E','Å');
			DecodeChar.Add('\x000F','å');
			DecodeChar.Add('\x0010','\x0394');
			DecodeChar.Add('\x0011','_');
			DecodeChar.Add('\x0012','\x03A6');
			DecodeChar.Add('\x0013','\x0393');
			DecodeChar.Add('\x0014','\x039B');
			DecodeChar.Add('\x0015','\x03A9');
			DecodeChar.Add('\x0016','\x03A0');
			DecodeChar.Add('\x0017','\x03A8');
			DecodeChar.Add('\x0018','\x03A3');
			DecodeChar.Add('\x0019','\x0398');
			DecodeChar.Add('\x001A','\x039E');
			// A lone escape with no known follower decodes to a non-breaking space, so this entry
			// must stay in place for GetDecodedString to fall back on.
			DecodeChar.Add('\x001B','\x00A0');
			// Extension table entry: the two-character string key is matched before the
			// single-char key, so "\x1B\n" decodes to form feed, not to a non-breaking space
			// followed by a newline.
			DecodeChar.Add(""+'\x001B'+'\n'/*0xA*/,'\x000C');
			DecodeChar.Add(""+'\x001B'+'\x0014'/*0x14*/,'^');
			DecodeChar.Add(""+'\x001B'+'\x0028'/*0x28*/,'{');
			DecodeChar.Add(""+'\x001B'+'\x0029'/*0x29*/,'}');
			DecodeChar.Add(""+'\x001B'+'\x002F'/*0x2F*/,'\\');
			DecodeChar.Add(""+'\x001B'+'\x003C'/*0x3C*/,'[');
			DecodeChar.Add(""+'\x001B'+'\x003D'/*0x3D*/,'~');
			DecodeChar.Add(""+'\x001B'+'\x003E'/*0x3E*/,']');
			DecodeChar.Add(""+'\x001B'+'\x0040'/*0x40*/,'|');
			DecodeChar.Add(""+'\x001B'+'\x0065'/*0x65*/,'€');
			DecodeChar.Add('\x001C','Æ');
			DecodeChar.Add('\x001D','æ');
			DecodeChar.Add('\x001E','ß');
			DecodeChar.Add('\x001F','É');
			DecodeChar.Add('\x0020',' ');
			DecodeChar.Add('\x0021','!');
			DecodeChar.Add('\x0022','"');
			DecodeChar.Add('\x0023','#');
			DecodeChar.Add('\x0024','¤');
			DecodeChar.Add('\x0025','%');
			DecodeChar.Add('\x0026','&');
			DecodeChar.Add('\x0027','\'');
			DecodeChar.Add('\x0028','(');
			DecodeChar.Add('\x0029',')');
			DecodeChar.Add('\x002A','*');
			DecodeChar.Add('\x002B','+');
			DecodeChar.Add('\x002C',',');
			DecodeChar.Add('\x002D','-');
			DecodeChar.Add('\x002E','.');
			DecodeChar.Add('\x002F','/');
			DecodeChar.Add('\x0030','0');
			DecodeChar.Add('\x0031','1');
			DecodeChar.Add('\x0032','2');
			DecodeChar.Add('\x0033','3');
			DecodeChar.Add('\x0034','4');
			DecodeChar.Add('\x0035','5');
			DecodeChar.Add('\x0036','6');
			DecodeChar.Add('\x0037','7');
			DecodeChar.Add('\x0038','8');
			DecodeChar.Add('\x0039','9');
			DecodeChar.Add('\x003A',':');
			DecodeChar.Add('\x003B',';');
			DecodeChar.Add('\x003C','<');
			DecodeChar.Add('\x003D','=');
			DecodeChar.Add('\x003E','>');
			DecodeChar.Add('\x003F','?');
			DecodeChar.Add('\x0040','¡');
			DecodeChar.Add('\x0041','A');
			DecodeChar.Add('\x0042','B');
			DecodeChar.Add('\x0043','C');
			DecodeChar.Add('\x0044','D');
			DecodeChar.Add('\x0045','E');
			DecodeChar.Add('\x0046','F');
			DecodeChar.Add('\x0047','G');
			DecodeChar.Add('\x0048','H');
			DecodeChar.Add('\x0049','I');
			DecodeChar.Add('\x004A','J');
			DecodeChar.Add('\x004B','K');
			DecodeChar.Add('\x004C','L');
			DecodeChar.Add('\x004D','M');
			DecodeChar.Add('\x004E','N');
			DecodeChar.Add('\x004F','O');
			DecodeChar.Add('\x0050','P');
			DecodeChar.Add('\x0051','Q');
			DecodeChar.Add('\x0052','R');
			DecodeChar.Add('\x0053','S');
			DecodeChar.Add('\x0054','T');
			DecodeChar.Add('\x0055','U');
			DecodeChar.Add('\x0056','V');
			DecodeChar.Add('\x0057','W');
			DecodeChar.Add('\x0058','X');
			DecodeChar.Add('\x0059','Y');
			DecodeChar.Add('\x005A','Z');
			DecodeChar.Add('\x005B','Ä');
			DecodeChar.Add('\x005C','Ö');
			DecodeChar.Add('\x005D','Ñ');
			DecodeChar.Add('\x005E','Ü');
			DecodeChar.Add('\x005F','§');
			DecodeChar.Add('\x0060','¿');
			DecodeChar.Add('\x0061','a');
			DecodeChar.Add('\x0062','b');
			DecodeChar.Add('\x0063','c');
			DecodeChar.Add('\x0064','d');
			DecodeChar.Add('\x0065','e');
			DecodeChar.Add('\x0066','f');
			DecodeChar.Add('\x0067','g');
			DecodeChar.Add('\x0068','h');
			DecodeChar.Add('\x0069','i');
			DecodeChar.Add('\x006A','j');
			DecodeChar.Add('\x006B','k');
			DecodeChar.Add('\x006C','l');
			DecodeChar.Add('\x006D','m');
			DecodeChar.Add('\x006E','n');
			DecodeChar.Add('\x006F','o');
			DecodeChar.Add('\x0070','p');
			DecodeChar.Add('\x0071','q');
			DecodeChar.Add('\x0072','r');
			DecodeChar.Add('\x0073','s');
			DecodeChar.Add('\x0074','t');
			DecodeChar.Add('\x0075','u');
			DecodeChar.Add('\x0076','v');
			DecodeChar.Add('\x0077','w');
			DecodeChar.Add('\x0078','x');
			DecodeChar.Add('\x0079','y');
			DecodeChar.Add('\x007A','z');
			DecodeChar.Add('\x007B','ä');
			DecodeChar.Add('\x007C','ö');
			DecodeChar.Add('\x007D','ñ');
			DecodeChar.Add('\x007E','ü');
			DecodeChar.Add('\x007F','à');

			// The lossless encode table is built by inverting DecodeChar, so each decoded value
			// must be unique or Hashtable.Add throws while the type is initialising. Escape
			// entries invert to a two-character string value, so, for example, '{' encodes as 0x1B
			// 0x28.
			foreach(object c in DecodeChar.Keys)
			{
				EncodeCharLossless.Add(DecodeChar[c],c);
			}

			// Character tolerance
			EncodeCharLossless.Add('Ç','\x0009');
			EncodeCharLossless.Add('\x0391','A');
			EncodeCharLossless.Add('\x0392','B');

			EncodeCharLossless.Add('\x0395','E');
			EncodeCharLossless.Add('\x0397','H');
			EncodeCharLossless.Add('\x0399','I');
			EncodeCharLossless.Add('\x039A','K');
			EncodeCharLossless.Add('\x039C','M');
			EncodeCharLossless.Add('\x039D','N');
			EncodeCharLossless.Add('\x039F','O');
			EncodeCharLossless.Add('\x03A1','P');

			EncodeCharLossless.Add('\x03A4','T');
			EncodeCharLossless.Add('\x03A5','Y');
			EncodeCharLossless.Add('\x03A7','X');
			EncodeCharLossless.Add('\x0396','Z');


		
			// Each key must differ from every key in EncodeCharLossless, because the lossless
			// table is checked first and would otherwise hide the entry. A value may be an
			// escape-table character, such as '\\', '^', '|' or '~'; it is appended as that
			// character and not expanded into an escape sequence.
			EncodeCharTransform.Add('Ô','\\');
			EncodeCharTransform.Add('Õ','\\');

			EncodeCharTransform.Add('Ò','\x0008');
			EncodeCharTransform.Add('Ó','\x0008');

			EncodeCharTransform.Add('Ù','\x0006');
			EncodeCharTransform.Add('Ú','\x0006');

			EncodeCharTransform.Add('Û','^');
			EncodeCharTransform.Add('Ü','^');

			EncodeCharTransform.Add('á','\x007F');
			EncodeCharTransform.Add('â','\x007F');
			EncodeCharTransform.Add('ã','\x007F');

			EncodeCharTransform.Add('í','\x0007');
			EncodeCharTransform.Add('î','\x0007');
			EncodeCharTransform.Add('ï','\x0007');

			EncodeCharTransform.Add('ò','\x0008');
			EncodeCharTransform.Add('ó','\x0008');

			EncodeCharTransform.Add('ô','|');
			EncodeCharTransform.Add('õ','|');

			EncodeCharTransform.Add('ú','\x0006');

			EncodeCharTransform.Add('û','~');

			EncodeCharTransform.Add('ő','|');

			EncodeCharTransform.Add('Ő','\\');
			EncodeCharTransform.Add('Ű','^');
			EncodeCharTransform.Add('ű','~');


			EncodeCharTransform.Add('È','\x001F');
			EncodeCharTransform.Add('Ì','\x0007');
			EncodeCharTransform.Add('Í','\x0007');

			EncodeCharTransform.Add('À','\x000E');
			EncodeCharTransform.Add('Á','\x000E');
		}
		#endregion
		#region Member functions of the class. (general, private, protected, public, static)
		/// <summary>
		/// Encodes each character through the lossless table, then the transform table, and
		/// otherwise emits '?'. A null instr throws; an empty one returns an empty string with
		/// result 0.
		/// </summary>
		public static string GetEncodedString(string instr, out int encodingResult)
		{
			// Starts as ENCODING_RESULT_ALLACCEPTED.
			encodingResult = 0;

			StringBuilder returnvalue = new StringBuilder();
			for (int i = 0; i < instr.Length; i++)
			{
				if (EncodeCharLossless[instr[i]] != null)
				{
					returnvalue.Append(EncodeCharLossless[instr[i]]);
				}
				else if (EncodeCharTransform[instr[i]] != null)
				{
					// Mark that this encoding contains some characters that are not similar, but near
					if (encodingResult == ENCODING_RESULT_ALLACCEPTED)
					{
						encodingResult = ENCODING_RESULT_ALLACCEPTEDWITHTRANSFORMATIONS;
					}
					
					returnvalue.Append(EncodeCharTransform[instr[i]]);
				}
				else
				{
					// Overrides any earlier transform result; it is never lowered again
					// afterwards.
					encodingResult = ENCODING_RESULT_SOMENOTACCEPTED;
					returnvalue.Append('?'); // GSM 0338 Gsm 7 Character encoding 0x3F and ?
				}
			}
			return returnvalue.ToString();
		}

		/// <summary>
		/// Decodes GSM characters to text. A two-character escape is tried before the single
		/// character, so 0x1B 0x65 becomes '€'. Any unmapped code, such as 0x80 or above, becomes
		/// '?' and sets ENCODING_RESULT_SOMENOTACCEPTED.
		/// </summary>
		public static string GetDecodedString(string instr, out int encodingResult)
		{
			encodingResult = 0;

			StringBuilder returnvalue = new StringBuilder();
			for (int i = 0; i < instr.Length; i++)
			{
				// The bounds check keeps a trailing 0x1B from reading past the end; in that case
				// it falls through to the single-char lookup.
				if (i < instr.Length-1 && DecodeChar[instr[i]+""+instr[i+1]+""] != null)
				{
					returnvalue.Append(DecodeChar[instr[i]+""+instr[i+1]+""]);
					i++; // Escape sequence detected, skip next in loop
				}
				else if (DecodeChar[instr[i]] != null)
				{
					returnvalue.Append(DecodeChar[instr[i]]);
				}
				else
				{
					encodingResult = ENCODING_RESULT_SOMENOTACCEPTED;
					returnvalue.Append('?'); // GSM 0338 Gsm 7 Character decoding ?
				}
			}
			return returnvalue.ToString();
		}

		/// <summary>
		/// Converts a text to its GSM 7 bit character representation.
		/// Characters without an exact GSM equivalent are replaced by a similar character or by '?'.
		/// </summary>
		/// <param name="instr">Cannot be null.</param>
		/// <returns>The encoded string.</returns>
		public static string GetEncodedString(string instr)
		{
			int encodingResult; // Result is not needed here.
			return GetEncodedString(instr, out encodingResult);
		}

		/// <summary>
		/// Converts a GSM 7 bit character representation back to text.
		/// Escape sequences are resolved to the characters of the extension table, unknown characters become '?'.
		/// </summary>
		/// <param name="instr">Cannot be null.</param>
		/// <returns>The decoded string.</returns>
		public static string GetDecodedString(string instr)
		{
			int encodingResult = 0;// Result is not needed here.
			return GetDecodedString(instr, out encodingResult);
		}
		#endregion
	}
}
