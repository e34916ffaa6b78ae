using System.Collections;
using System.Text;

namespace ozEncoding
{
    /// <summary>
    /// Charset class to encode / decode / check the character set IA5 AT.
    /// </summary>
    public sealed class ozIA5_ATEncoding : ozEncoding
    {
        #region Members
        /// <summary>
        /// Maps a normal character to its IA5 AT code when the round trip gives back the same
        /// character.
        /// </summary>
        private static Hashtable EncodeCharLossless = new Hashtable();
        /// <summary>
        /// Maps characters that have no exact code to a code for a similar-looking character, so
        /// decoding does not give back the original.
        /// </summary>
        private static Hashtable EncodeCharTransform = new Hashtable();
        /// <summary>
        /// Keys are either a single char or a two-character string starting with 0x1B, so lookups
        /// must use the same key type that was added.
        /// </summary>
        private static Hashtable DecodeChar = new Hashtable();
        #endregion
        #region Constructor
        /// <summary>
        /// Static constructor filling the conversion tables
        /// </summary>
		static ozIA5_ATEncoding()
		{
            DecodeChar.Add((char)0x00, '@');    // IRA/ASCII
            DecodeChar.Add((char)0x01, '£');    // Pound sign
            DecodeChar.Add((char)0x02, '$');    // 
            DecodeChar.Add((char)0x03, '¥');    // Yen sign
            DecodeChar.Add((char)0x04, 'è');    // Latin small letter E with grave
            DecodeChar.Add((char)0x05, 'é');    // Latin small letter E with acute
            DecodeChar.Add((char)0x06, 'ù');    // Latin small letter U with grave
            DecodeChar.Add((char)0x07, 'ì');    // Latin small letter I with grave
            DecodeChar.Add((char)0x08, 'ò');    // Latin small letter O with grave
            DecodeChar.Add((char)0x09, 'ç');    // Latin small letter C with cedilla
            DecodeChar.Add((char)0x0A, '\n');   // Line feed
            DecodeChar.Add((char)0x0B, 'Ø');    // Latin capital letter O with stroke
            DecodeChar.Add((char)0x0C, 'ø');    // Latin small letter O with stroke
            DecodeChar.Add((char)0x0D, '\r');   // Carriage return
            DecodeChar.Add((char)0x0E, 'Å');    // Latin capital letter A with ring above
            DecodeChar.Add((char)0x0F, 'å');    // Latin small letter A with ring above
            DecodeChar.Add((char)0x10, 'Δ');    // Greek capital letter Delta
            DecodeChar.Add((char)0x11, '_');    // Underscore
            DecodeChar.Add((char)0x12, 'Φ');    // Greek capital letter Phi
            DecodeChar.Add((char)0x13, 'Γ');    // Greek capital letter Gamma
            DecodeChar.Add((char)0x14, 'Λ');    // Greek capital letter Lambda
            DecodeChar.Add((char)0x15, 'Ω');    // Greek capital letter Omega
            DecodeChar.Add((char)0x16, 'Π');    // Greek capital letter Pi
            DecodeChar.Add((char)0x17, 'Ψ');    // Greek capital letter Psi
            DecodeChar.Add((char)0x18, 'Σ');    // Greek capital letter Sigma
            DecodeChar.Add((char)0x19, 'Θ');    // Greek capital letter Theta
            DecodeChar.Add((char)0x1A, 'Ξ');    // Greek capital letter Xi
            // A lone 0x1B decodes to a no-break space, but Decode tries the two-character escape
            // pairs below first, so 0x1B followed by a listed code never reaches this entry.
            DecodeChar.Add((char)0x1B, '\u00A0');      // <NBSP>
            // The escape pairs are string keys, so they never collide with the single-char keys;
            // Encode maps for example '{' to the two characters 0x1B 0x28.
            DecodeChar.Add((char)0x1B + "\x0A", (char)0x0C);      // Escape + Form feed
            DecodeChar.Add((char)0x1B + "\x14", '^');  // Escape + Circumflex
            DecodeChar.Add((char)0x1B + "\x28", '{');  // Escape + Left curly bracket
            DecodeChar.Add((char)0x1B + "\x29", '}');  // Escape + Right curly bracket
            DecodeChar.Add((char)0x1B + "\x2F", '\\'); // Escape + Backslash
            DecodeChar.Add((char)0x1B + "\x3C", '[');  // Escape + Left square bracket
            DecodeChar.Add((char)0x1B + "\x3D", '~');  // Escape + Tilde
            DecodeChar.Add((char)0x1B + "\x3E", ']');  // Escape + Right square bracket
            DecodeChar.Add((char)0x1B + "\x40", '|');  // Escape + Vertical bar
            DecodeChar.Add((char)0x1B + "\x65", '€');  // Escape + Euro sign
            DecodeChar.Add((char)0x1C, 'Æ');    // Latin capital letter AE
            DecodeChar.Add((char)0x1D, 'æ');    // Latin small letter AE
            DecodeChar.Add((char)0x1E, 'ß');    // Latin small letter sharp S
            DecodeChar.Add((char)0x1F, 'É');    // Latin capital letter E with acute
            DecodeChar.Add((char)0x20, ' ');    // Space
            DecodeChar.Add((char)0x21, '!');    // Exclamation mark
            DecodeChar.Add((char)0x22, '"');    // Quotation mark
            DecodeChar.Add((char)0x23, '#');    // Number sign
            DecodeChar.Add((char)0x24, '¤');    // Currency sign
            DecodeChar.Add((char)0x25, '%');    // Percent sign
            DecodeChar.Add((char)0x26, '&');    // Ampersand
            DecodeChar.Add((char)0x27, '\'');   // Apostrophe
            DecodeChar.Add((char)0x28, '(');    // Left parenthesis
            DecodeChar.Add((char)0x29, ')');    // Right parenthesis
            DecodeChar.Add((char)0x2A, '*');    // Asterisk
            DecodeChar.Add((char)0x2B, '+');    // Plus sign
            DecodeChar.Add((char)0x2C, ',');    // Comma
            DecodeChar.Add((char)0x2D, '-');    // Hyphen-minus
            DecodeChar.Add((char)0x2E, '.');    // Full stop
            DecodeChar.Add((char)0x2F, '/');    // Solidus
            DecodeChar.Add((char)0x30, '0');    // Digit zero
            DecodeChar.Add((char)0x31, '1');    // Digit one
            DecodeChar.Add((char)0x32, '2');    // Digit two
            DecodeChar.Add((char)0x33, '3');    // Digit three
            DecodeChar.Add((char)0x34, '4');    // Digit four
            DecodeChar.Add((char)0x35, '5');    // Digit five
            DecodeChar.Add((char)0x36, '6');    // Digit six
            DecodeChar.Add((char)0x37, '7');    // Digit seven
            DecodeChar.Add((char)0x38, '8');    // Digit eight
            DecodeChar.Add((char)0x39, '9');    // Digit nine
            DecodeChar.Add((char)0x3A, ':');    // Colon
            DecodeChar.Add((char)0x3B, ';');    // Semicolon
            DecodeChar.Add((char)0x3C, '<');    // Less-than sign
            DecodeChar.Add((char)0x3D, '=');    // Equals sign
            DecodeChar.Add((char)0x3E, '>');    // Greater-than sign
            DecodeChar.Add((char)0x3F, '?');    // Question mark
            DecodeChar.Add((char)0x40, '¡');    // Inverted exclamation mark
            DecodeChar.Add((char)0x41, 'A');    // Latin capital letter A
            DecodeChar.Add((char)0x42, 'B');    // Latin capital letter B
            DecodeChar.Add((char)0x43, 'C');    // Latin capital letter C
            DecodeChar.Add((char)0x44, 'D');    // Latin capital letter D
            DecodeChar.Add((char)0x45, 'E');    // Latin capital letter E
            DecodeChar.Add((char)0x46, 'F');    // Latin capital letter F
            DecodeChar.Add((char)0x47, 'G');    // Latin capital letter G
            DecodeChar.Add((char)0x48, 'H');    // Latin capital letter H
            DecodeChar.Add((char)0x49, 'I');    // Latin capital letter I
            DecodeChar.Add((char)0x4A, 'J');    // Latin capital letter J
            DecodeChar.Add((char)0x4B, 'K');    // Latin capital letter K
            DecodeChar.Add((char)0x4C, 'L');    // Latin capital letter L
            DecodeChar.Add((char)0x4D, 'M');    // Latin capital letter M
            DecodeChar.Add((char)0x4E, 'N');    // Latin capital letter N
            DecodeChar.Add((char)0x4F, 'O');    // Latin capital letter O
            DecodeChar.Add((char)0x50, 'P');    // Latin capital letter P
            DecodeChar.Add((char)0x51, 'Q');    // Latin capital letter Q
            DecodeChar.Add((char)0x52, 'R');    // Latin capital letter R
            DecodeChar.Add((char)0x53, 'S');    // Latin capital letter S
            DecodeChar.Add((char)0x54, 'T');    // Latin capital letter T
            DecodeChar.Add((char)0x55, 'U');    // Latin capital letter U
            DecodeChar.Add((char)0x56, 'V');    // Latin capital letter V
            DecodeChar.Add((char)0x57, 'W');    // Latin capital letter W
            DecodeChar.Add((char)0x58, 'X');    // Latin capital letter X
            DecodeChar.Add((char)0x59, 'Y');    // Latin capital letter Y
            DecodeChar.Add((char)0x5A, 'Z');    // Latin capital letter Z
            DecodeChar.Add((char)0x5B, 'Ä');    // Latin capital letter A with diaeresis
            DecodeChar.Add((char)0x5C, 'Ö');    // Latin capital letter O with diaeresis
            DecodeChar.Add((char)0x5D, 'Ñ');    // Latin capital letter N with tilde
            DecodeChar.Add((char)0x5E, 'Ü');    // Latin capital letter U with diaeresis
            DecodeChar.Add((char)0x5F, '§');    // Section sign
            DecodeChar.Add((char)0x60, '¿');    // Inverted question mark
            DecodeChar.Add((char)0x61, 'a');    // Latin small letter A
            DecodeChar.Add((char)0x62, 'b');    // Latin small letter B
            DecodeChar.Add((char)0x63, 'c');    // Latin small letter C
            DecodeChar.Add((char)0x64, 'd');    // Latin small letter D
            DecodeChar.Add((char)0x65, 'e');    // Latin small letter E
            DecodeChar.Add((char)0x66, 'f');    // Latin small letter F
            DecodeChar.Add((char)0x67, 'g');    // Latin small letter G
            DecodeChar.Add((char)0x68, 'h');    // Latin small letter H
            DecodeChar.Add((char)0x69, 'i');    // Latin small letter I
            DecodeChar.Add((char)0x6A, 'j');    // Latin small letter J
            DecodeChar.Add((char)0x6B, 'k');    // Latin small letter K
            DecodeChar.Add((char)0x6C, 'l');    // Latin small letter L
            DecodeChar.Add((char)0x6D, 'm');    // Latin small letter M
            DecodeChar.Add((char)0x6E, 'n');    // Latin small letter N
            DecodeChar.Add((char)0x6F, 'o');    // Latin small letter O
            DecodeChar.Add((char)0x70, 'p');    // Latin small letter P
            DecodeChar.Add((char)0x71, 'q');    // Latin small letter Q
            DecodeChar.Add((char)0x72, 'r');    // Latin small letter R
            DecodeChar.Add((char)0x73, 's');    // Latin small letter S
            DecodeChar.Add((char)0x74, 't');    // Latin small letter T
            DecodeChar.Add((char)0x75, 'u');    // Latin small letter U
            DecodeChar.Add((char)0x76, 'v');    // Latin small letter V
            DecodeChar.Add((char)0x77, 'w');    // Latin small letter W
            DecodeChar.Add((char)0x78, 'x');    // Latin small letter X
            DecodeChar.Add((char)0x79, 'y');    // Latin small letter Y
            DecodeChar.Add((char)0x7A, 'z');    // Latin small letter Z
            DecodeChar.Add((char)0x7B, 'ä');    // Latin small letter A with diaeresis
            DecodeChar.Add((char)0x7C, 'ö');    // Latin small letter O with diaeresis
            DecodeChar.Add((char)0x7D, 'ñ');    // Latin small letter N with tilde
            DecodeChar.Add((char)0x7E, 'ü');    // Latin small letter U with diaeresis
            DecodeChar.Add((char)0x7F, 'à');    // Latin small letter A with grave

            // Builds the encode table as the exact inverse of DecodeChar; Hashtable.Add throws on
            // a duplicate, so two decode entries giving the same character would make type
            // initialisation fail.
            foreach (object c in DecodeChar.Keys)
            {
                EncodeCharLossless.Add(DecodeChar[c], c);
            }
            // Extra lossless entry pointing capital C with cedilla at the same code as the small
            // letter, so decoding 0x09 always gives the small letter.
            EncodeCharLossless.Add('Ç',  '\x09');

            // Transformations
            EncodeCharTransform.Add('Ô',  '\\');
            // Transform values are target characters that go through no second lookup, so each
            // must already be the final output code.
            EncodeCharTransform.Add('Õ',  '\\');
            EncodeCharTransform.Add('Ò',  '\b');
            EncodeCharTransform.Add('Ó',  '\b');
            EncodeCharTransform.Add('Ù',  '\x06');
            EncodeCharTransform.Add('Ú',  '\x06');
            EncodeCharTransform.Add('Û',  '^');
            EncodeCharTransform.Add('Ü',  '^');
            EncodeCharTransform.Add('á',  '\x7f');
            EncodeCharTransform.Add('â',  '\x7f');
            EncodeCharTransform.Add('ã',  '\x7f');
            EncodeCharTransform.Add('í',  '\a');
            EncodeCharTransform.Add('î',  '\a');
            EncodeCharTransform.Add('ï',  '\a');
            EncodeCharTransform.Add('ò',  '\b');
            EncodeCharTransform.Add('ó',  '\b');
            EncodeCharTransform.Add('ô',  '|');
            EncodeCharTransform.Add('õ',  '|');
            EncodeCharTransform.Add('ú',  '\x06');
            EncodeCharTransform.Add('û',  '~');
            EncodeCharTransform.Add('ő',  '|');
            EncodeCharTransform.Add('Ő',  '\\');
            EncodeCharTransform.Add('Ű',  '^');
            EncodeCharTransform.Add('ű',  '~');
            EncodeCharTransform.Add('È',  '\x1f');
            EncodeCharTransform.Add('Ì',  '\a');
            EncodeCharTransform.Add('Í',  '\a');
            EncodeCharTransform.Add('À',  '\x0e');
            EncodeCharTransform.Add('Á',  '\x0e');
        }
        #endregion
        #region Methods
        /// <summary>
        /// Encode a string from normal chars to IA5_AT Charset
        /// </summary>
        /// <param name="instr">Ascii string to be converted</param>
        /// <param name="encodingResult">Indicates if on all letter it was possible to convert</param>
        /// <returns>Returns the converted string</returns>
		public override string GetEncodedString(string instr, out int encodingResult)
		{
            // Lossless encoding
            encodingResult = ENCODING_RESULT_ALLACCEPTED;

            StringBuilder outstr = new StringBuilder();
            // Output has one entry per input character except escape pairs, which add two; unknown
            // characters become '?'.
            for (int i = 0; i < instr.Length; i++)
            {
                // Lossless is tried before transform, so a character in both tables always encodes
                // losslessly.
                if (EncodeCharLossless[instr[i]] != null)
                {
                    outstr.Append(EncodeCharLossless[instr[i]]);
                }
                else if (EncodeCharTransform[instr[i]] != null)
                {
                    // Transformed encoding
                    if (encodingResult == ENCODING_RESULT_ALLACCEPTED)
                    {
                        // Only raises the result from all accepted; it never lowers a result that
                        // is already some not accepted.
                        encodingResult = ENCODING_RESULT_ALLACCEPTEDWITHTRANSFORMATIONS;
                    }
                    outstr.Append(EncodeCharTransform[instr[i]]);
                }
                else
                {
                    // Not accepted encoding
                    encodingResult = ENCODING_RESULT_SOMENOTACCEPTED;
                    // The '?' keeps the output length aligned with the input; the result flag is
                    // the only sign the character was lost.
                    outstr.Append('?');
                }
            }
            return outstr.ToString();
        }

        /// <summary>
        /// Decode a string from IA5_AT Charset to Ascii
        /// </summary>
        /// <param name="instr">IA5 AT string to be converted</param>
        /// <param name="encodingResult">Indicates if on all letter it was possible to convert</param>
        /// <returns>Returns the converted string</returns>
		public override string GetDecodedString(string instr, out int encodingResult)
		{
            // Lossless decoding
            encodingResult = ENCODING_RESULT_ALLACCEPTED;

            StringBuilder outstr = new StringBuilder();

            for (int i = 0; i < instr.Length; i++)
            {
                // Tries the two-character escape pair before the single character, so 0x1B 0x28
                // becomes '{' and not a no-break space followed by '('.
                if (i < instr.Length - 1 && DecodeChar[instr[i] + instr[i + 1].ToString()] != null)
                {
                    outstr.Append(DecodeChar[instr[i] + instr[i + 1].ToString()]);
                    // Skips the second character of the pair so it is not decoded again on its
                    // own.
                    i++; // increment one more!
                }
                else if (DecodeChar[instr[i]] != null)
                {
                    outstr.Append(DecodeChar[instr[i]]);
                }
                else
                {
                    // Codes outside the table, for example 0x80 and above, become '?' and set the
                    // result to not accepted.
                    encodingResult = ENCODING_RESULT_SOMENOTACCEPTED;
                    outstr.Append('?');
                }

            }

            return outstr.ToString();
		}
        #endregion
    }
}
