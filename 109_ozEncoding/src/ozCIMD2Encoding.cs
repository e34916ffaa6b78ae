/*
 * Converts text between Unicode and a CIMD2 character form in which many non-ASCII letters are
 * written as underscore escape sequences, such as "_Oa" for '@'. Static lookup tables are built
 * once in the static constructor and drive both directions. Decoding scans the input and tries
 * escape sequences longest first, then three single-character tables in falling priority. Encoding
 * uses a reverse table derived from the escape table and the first single-character table.
 * Conversions to and from GSM 7-bit text go through an ozGSM7bitEncoding instance, so each
 * GSM-side call is a two-step pipeline whose result codes are merged. Characters that no table
 * covers become '?' and set the result to ENCODING_RESULT_SOMENOTACCEPTED.
 */
using System.Collections;
using System.Text;

namespace ozEncoding
{
    /// <summary>
    /// Its only instance state is gsmEnc; the base class hands out one shared instance through
    /// ozEncoding.CIMD2.
    /// </summary>
    public sealed class ozCIMD2Encoding : ozEncoding
    {
        /// <summary>
        /// Runs once before first use. Both decode tables must be filled before the reverse table
        /// at the end is derived, because that derivation reads them.
        /// </summary>
        static ozCIMD2Encoding()
        {
            // Escape keys are 3, 4 or 6 characters long. A new key must have one of the lengths
            // listed in possibleLengths7bitSpecial, or the decoder will never try it.
            DecodeCIMD2CharStr_7bitSpecial.Add("_Oa", '@');
            DecodeCIMD2CharStr_7bitSpecial.Add("_L-", '£');
            DecodeCIMD2CharStr_7bitSpecial.Add("_Y-", '¥');
            DecodeCIMD2CharStr_7bitSpecial.Add("_e`", 'è');
            DecodeCIMD2CharStr_7bitSpecial.Add("_e\"", 'é');
            DecodeCIMD2CharStr_7bitSpecial.Add("_u`", 'ù');
            DecodeCIMD2CharStr_7bitSpecial.Add("_i`", 'ì');
            DecodeCIMD2CharStr_7bitSpecial.Add("_o`", 'ò');
            DecodeCIMD2CharStr_7bitSpecial.Add("_C,", 'ç');
            DecodeCIMD2CharStr_7bitSpecial.Add("_O/", 'Ø');
            DecodeCIMD2CharStr_7bitSpecial.Add("_o/", 'ø');
            DecodeCIMD2CharStr_7bitSpecial.Add("_A*", 'Å');
            DecodeCIMD2CharStr_7bitSpecial.Add("_a*", 'å');
            DecodeCIMD2CharStr_7bitSpecial.Add("_gd", 'Δ');
            DecodeCIMD2CharStr_7bitSpecial.Add("_--", '_');
            DecodeCIMD2CharStr_7bitSpecial.Add("_gf", 'Φ');
            DecodeCIMD2CharStr_7bitSpecial.Add("_gg", 'Γ');
            DecodeCIMD2CharStr_7bitSpecial.Add("_gl", 'Λ');
            DecodeCIMD2CharStr_7bitSpecial.Add("_go", 'Ω');
            DecodeCIMD2CharStr_7bitSpecial.Add("_gp", 'Π');
            DecodeCIMD2CharStr_7bitSpecial.Add("_gi", 'Ψ');
            DecodeCIMD2CharStr_7bitSpecial.Add("_gs", 'Σ');
            DecodeCIMD2CharStr_7bitSpecial.Add("_gt", 'Θ');
            DecodeCIMD2CharStr_7bitSpecial.Add("_gx", 'Ξ');
            // "_XX" is a prefix of every longer _XX key below, which is why the decoder tries
            // longer lengths first. Tried alone, "_XX(" would decode as a non-breaking space
            // followed by '('.
            DecodeCIMD2CharStr_7bitSpecial.Add("_XX", '\u00a0');
            DecodeCIMD2CharStr_7bitSpecial.Add("_XX\n", '\u000c');
            DecodeCIMD2CharStr_7bitSpecial.Add("_XX_gl", '^');
            DecodeCIMD2CharStr_7bitSpecial.Add("_XX(", '{');
            DecodeCIMD2CharStr_7bitSpecial.Add("_XX)", '}');
            DecodeCIMD2CharStr_7bitSpecial.Add("_XX/", '\\');
            DecodeCIMD2CharStr_7bitSpecial.Add("_XX<", '[');
            DecodeCIMD2CharStr_7bitSpecial.Add("_XX=", '~');
            DecodeCIMD2CharStr_7bitSpecial.Add("_XX>", ']');
            DecodeCIMD2CharStr_7bitSpecial.Add("_XX_!!", '|');
            DecodeCIMD2CharStr_7bitSpecial.Add("_XXe", '€');
            DecodeCIMD2CharStr_7bitSpecial.Add("_AE", 'Æ');
            DecodeCIMD2CharStr_7bitSpecial.Add("_ae", 'æ');
            DecodeCIMD2CharStr_7bitSpecial.Add("_ss", 'ß');
            DecodeCIMD2CharStr_7bitSpecial.Add("_E\"", 'É');
            DecodeCIMD2CharStr_7bitSpecial.Add("_qq", '"');
            DecodeCIMD2CharStr_7bitSpecial.Add("_ox", '¤');
            DecodeCIMD2CharStr_7bitSpecial.Add("_!!", '¡');
            DecodeCIMD2CharStr_7bitSpecial.Add("_A\"", 'Ä');
            DecodeCIMD2CharStr_7bitSpecial.Add("_O\"", 'Ö');
            DecodeCIMD2CharStr_7bitSpecial.Add("_N~", 'Ñ');
            DecodeCIMD2CharStr_7bitSpecial.Add("_U\"", 'Ü');
            DecodeCIMD2CharStr_7bitSpecial.Add("_so", '§');
            DecodeCIMD2CharStr_7bitSpecial.Add("_??", '¿');
            DecodeCIMD2CharStr_7bitSpecial.Add("_a\"", 'ä');
            DecodeCIMD2CharStr_7bitSpecial.Add("_o\"", 'ö');
            DecodeCIMD2CharStr_7bitSpecial.Add("_n~", 'ñ');
            DecodeCIMD2CharStr_7bitSpecial.Add("_u\"", 'ü');
            DecodeCIMD2CharStr_7bitSpecial.Add("_a`", 'à');

            // Specification maps single characters as they appear in CIMD2 text. Most map to
            // themselves, but the bracket, backslash, caret, brace, bar and tilde positions carry
            // national letters, e.g. '[' decodes to 'Ä'. This is the only single-character table
            // that feeds the encoder.
            DecodeISOLatinChar_Specification.Add('@', '@');
            // Probably entries accept ISO Latin characters that arrive unescaped. Only the decoder
            // reads them, and only after the escape and Specification lookups fail.
            DecodeISOLatinChar_Probably.Add('£', '£');
            DecodeISOLatinChar_Specification.Add('$', '$');
            DecodeISOLatinChar_Probably.Add('¥', '¥');
            DecodeISOLatinChar_Probably.Add('è', 'è');
            DecodeISOLatinChar_Probably.Add('é', 'é');
            DecodeISOLatinChar_Probably.Add('ù', 'ù');
            DecodeISOLatinChar_Probably.Add('ì', 'ì');
            DecodeISOLatinChar_Probably.Add('ò', 'ò');
            // The one Probably entry whose key and value differ: uppercase 'Ç' is folded to
            // lowercase 'ç'.
            DecodeISOLatinChar_Probably.Add('Ç', 'ç');
            DecodeISOLatinChar_Specification.Add('\n', '\n');
            DecodeISOLatinChar_Probably.Add('Ø', 'Ø');
            DecodeISOLatinChar_Probably.Add('ø', 'ø');
            DecodeISOLatinChar_Specification.Add('\r', '\r');
            DecodeISOLatinChar_Specification.Add(']', 'Å');
            DecodeISOLatinChar_Specification.Add('}', 'å');
            // Guess entries accept the national letters in their literal form, e.g. 'Å' decodes to
            // 'Å' although its Specification position is ']'. They are the last fallback before
            // '?'.
            DecodeISOLatinChar_Guess.Add('Å', 'Å');
            DecodeISOLatinChar_Guess.Add('å', 'å');
            DecodeISOLatinChar_Probably.Add('_', '_');
            DecodeISOLatinChar_Probably.Add('Æ', 'Æ');
            DecodeISOLatinChar_Probably.Add('æ', 'æ');
            DecodeISOLatinChar_Probably.Add('ß', 'ß');
            DecodeISOLatinChar_Probably.Add('É', 'É');
            DecodeISOLatinChar_Specification.Add(' ', ' ');
            DecodeISOLatinChar_Specification.Add('!', '!');
            DecodeISOLatinChar_Specification.Add('"', '"');
            DecodeISOLatinChar_Specification.Add('#', '#');
            DecodeISOLatinChar_Probably.Add('¤', '¤');
            DecodeISOLatinChar_Specification.Add('%', '%');
            DecodeISOLatinChar_Specification.Add('&', '&');
            DecodeISOLatinChar_Specification.Add('\'', '\'');
            DecodeISOLatinChar_Specification.Add('(', '(');
            DecodeISOLatinChar_Specification.Add(')', ')');
            DecodeISOLatinChar_Specification.Add('*', '*');
            DecodeISOLatinChar_Specification.Add('+', '+');
            DecodeISOLatinChar_Specification.Add(',', ',');
            DecodeISOLatinChar_Specification.Add('-', '-');
            DecodeISOLatinChar_Specification.Add('.', '.');
            DecodeISOLatinChar_Specification.Add('/', '/');
            DecodeISOLatinChar_Specification.Add('0', '0');
            DecodeISOLatinChar_Specification.Add('1', '1');
            DecodeISOLatinChar_Specification.Add('2', '2');
            DecodeISOLatinChar_Specification.Add('3', '3');
            DecodeISOLatinChar_Specification.Add('4', '4');
            DecodeISOLatinChar_Specification.Add('5', '5');
            DecodeISOLatinChar_Specification.Add('6', '6');
            DecodeISOLatinChar_Specification.Add('7', '7');
            DecodeISOLatinChar_Specification.Add('8', '8');
            DecodeISOLatinChar_Specification.Add('9', '9');
            DecodeISOLatinChar_Specification.Add(':', ':');
            DecodeISOLatinChar_Specification.Add(';', ';');
            DecodeISOLatinChar_Specification.Add('<', '<');
            DecodeISOLatinChar_Specification.Add('=', '=');
            DecodeISOLatinChar_Specification.Add('>', '>');
            DecodeISOLatinChar_Specification.Add('?', '?');
            DecodeISOLatinChar_Probably.Add('¡', '¡');
            DecodeISOLatinChar_Specification.Add('A', 'A');
            DecodeISOLatinChar_Specification.Add('B', 'B');
            DecodeISOLatinChar_Specification.Add('C', 'C');
            DecodeISOLatinChar_Specification.Add('D', 'D');
            DecodeISOLatinChar_Specification.Add('E', 'E');
            DecodeISOLatinChar_Specification.Add('F', 'F');
            DecodeISOLatinChar_Specification.Add('G', 'G');
            DecodeISOLatinChar_Specification.Add('H', 'H');
            DecodeISOLatinChar_Specification.Add('I', 'I');
            DecodeISOLatinChar_Specification.Add('J', 'J');
            DecodeISOLatinChar_Specification.Add('K', 'K');
            DecodeISOLatinChar_Specification.Add('L', 'L');
            DecodeISOLatinChar_Specification.Add('M', 'M');
            DecodeISOLatinChar_Specification.Add('N', 'N');
            DecodeISOLatinChar_Specification.Add('O', 'O');
            DecodeISOLatinChar_Specification.Add('P', 'P');
            DecodeISOLatinChar_Specification.Add('Q', 'Q');
            DecodeISOLatinChar_Specification.Add('R', 'R');
            DecodeISOLatinChar_Specification.Add('S', 'S');
            DecodeISOLatinChar_Specification.Add('T', 'T');
            DecodeISOLatinChar_Specification.Add('U', 'U');
            DecodeISOLatinChar_Specification.Add('V', 'V');
            DecodeISOLatinChar_Specification.Add('W', 'W');
            DecodeISOLatinChar_Specification.Add('X', 'X');
            DecodeISOLatinChar_Specification.Add('Y', 'Y');
            DecodeISOLatinChar_Specification.Add('Z', 'Z');
            DecodeISOLatinChar_Specification.Add('[', 'Ä');
            DecodeISOLatinChar_Guess.Add('Ä', 'Ä');
            DecodeISOLatinChar_Specification.Add('\\', 'Ö');
            DecodeISOLatinChar_Guess.Add('Ö', 'Ö');
            DecodeISOLatinChar_Probably.Add('Ñ', 'Ñ');
            DecodeISOLatinChar_Specification.Add('^', 'Ü');
            DecodeISOLatinChar_Guess.Add('Ü', 'Ü');
            DecodeISOLatinChar_Probably.Add('§', '§');
            DecodeISOLatinChar_Probably.Add('¿', '¿');
            DecodeISOLatinChar_Specification.Add('a', 'a');
            DecodeISOLatinChar_Specification.Add('b', 'b');
            DecodeISOLatinChar_Specification.Add('c', 'c');




            DecodeISOLatinChar_Specification.Add('d', 'd');
            DecodeISOLatinChar_Specification.Add('e', 'e');
            DecodeISOLatinChar_Specification.Add('f', 'f');
            DecodeISOLatinChar_Specification.Add('g', 'g');
            DecodeISOLatinChar_Specification.Add('h', 'h');
            DecodeISOLatinChar_Specification.Add('i', 'i');
            DecodeISOLatinChar_Specification.Add('j', 'j');
            DecodeISOLatinChar_Specification.Add('k', 'k');
            DecodeISOLatinChar_Specification.Add('l', 'l');
            DecodeISOLatinChar_Specification.Add('m', 'm');
            DecodeISOLatinChar_Specification.Add('n', 'n');
            DecodeISOLatinChar_Specification.Add('o', 'o');
            DecodeISOLatinChar_Specification.Add('p', 'p');
            DecodeISOLatinChar_Specification.Add('q', 'q');
            DecodeISOLatinChar_Specification.Add('r', 'r');
            DecodeISOLatinChar_Specification.Add('s', 's');
            DecodeISOLatinChar_Specification.Add('t', 't');
            DecodeISOLatinChar_Specification.Add('u', 'u');
            DecodeISOLatinChar_Specification.Add('v', 'v');
            DecodeISOLatinChar_Specification.Add('w', 'w');
            DecodeISOLatinChar_Specification.Add('x', 'x');
            DecodeISOLatinChar_Specification.Add('y', 'y');
            DecodeISOLatinChar_Specification.Add('z', 'z');
            DecodeISOLatinChar_Specification.Add('{', 'ä');
            DecodeISOLatinChar_Guess.Add('ä', 'ä');
            DecodeISOLatinChar_Specification.Add('|', 'ö');
            DecodeISOLatinChar_Guess.Add('ö', 'ö');
            DecodeISOLatinChar_Probably.Add('ñ', 'ñ');
            DecodeISOLatinChar_Specification.Add('~', 'ü');
            DecodeISOLatinChar_Guess.Add('ü', 'ü');
            DecodeISOLatinChar_Probably.Add('à', 'à');

            // Escape sequences enter the reverse table first. A character reachable both ways
            // therefore encodes as its escape: '@' becomes "_Oa" rather than '@', 'Ä' becomes
            // "_A\"" rather than '[', and '"' becomes "_qq". The null check also keeps
            // Hashtable.Add from throwing on a character that is already present.
            foreach (string sElt in DecodeCIMD2CharStr_7bitSpecial.Keys)
                if (EncodeCharLossless[DecodeCIMD2CharStr_7bitSpecial[sElt]] == null)
                    EncodeCharLossless.Add(DecodeCIMD2CharStr_7bitSpecial[sElt], sElt);

            // Values added here are boxed chars, while those above are strings. The encoder
            // appends them as objects, so both kinds render through ToString.
            foreach (char cElt in DecodeISOLatinChar_Specification.Keys)
                if (EncodeCharLossless[DecodeISOLatinChar_Specification[cElt]] == null)
                    EncodeCharLossless.Add(DecodeISOLatinChar_Specification[cElt], cElt);

        }

        /// <summary>
        /// Maps an escape sequence to its decoded char. Keys are strings, so lookups must pass a
        /// Substring, not a char.
        /// </summary>
        private static readonly Hashtable DecodeCIMD2CharStr_7bitSpecial = new Hashtable();
        private static readonly Hashtable DecodeISOLatinChar_Specification = new Hashtable();
        /// <summary>
        /// Maps single chars to decoded chars. Like the Guess table below, it widens what the
        /// decoder accepts and has no counterpart in the reverse table.
        /// </summary>
        private static readonly Hashtable DecodeISOLatinChar_Probably = new Hashtable();
        private static readonly Hashtable DecodeISOLatinChar_Guess = new Hashtable();
        /// <summary>
        /// Each ozCIMD2Encoding instance gets its own GSM 7-bit converter, used by GetEncodedString
        /// and both GSM-side methods.
        /// </summary>
        private readonly ozGSM7bitEncoding gsmEnc = new ozGSM7bitEncoding();

        /// <summary>
        /// Ordered longest first so overlapping escapes such as "_XX_gl" and "_XX" resolve to the
        /// longer one. The array must cover every key length in the escape table.
        /// </summary>
        private static readonly int[] possibleLengths7bitSpecial = new[] { 6, 4, 3 };
        /// <summary>
        /// Maps a Unicode char to its CIMD2 form, either a string escape or a single char, and is
        /// filled only by the static constructor. A char the decoder accepts can still be missing
        /// here: uppercase 'Ç' decodes but has no entry, so it encodes as '?'.
        /// </summary>
        private static readonly Hashtable EncodeCharLossless = new Hashtable();

        public string GetEncodedStringFromGSM7bit(string instr, out int encodingResult)
        {
            encodingResult = ENCODING_RESULT_ALLACCEPTED;
            string decodedStr = gsmEnc.GetDecodedString(instr);
            var resultStr = new StringBuilder();

            // Hashtable returns null for a missing key, which is the test for an unmapped
            // character.
            for (int i = 0; i < decodedStr.Length; i++)
                if (EncodeCharLossless[decodedStr[i]] != null)
                    resultStr.Append(EncodeCharLossless[decodedStr[i]]);
                else
                {
                    // One unmapped character marks the whole result, but conversion continues and
                    // the character is kept in place as '?'.
                    encodingResult = ENCODING_RESULT_SOMENOTACCEPTED;
                    resultStr.Append('?');
                }

            return resultStr.ToString();

        }

        /// <summary>
        /// Converts Unicode to CIMD2 by way of GSM 7-bit. The GSM step sets encodingResult, and the
        /// second step can only lower it to SOMENOTACCEPTED. A transformation result from the first
        /// step therefore survives when the second step accepts everything.
        /// </summary>
        public override string GetEncodedString(string instr, out int encodingResult)
        {
            string gsm7bitEnc = gsmEnc.GetEncodedString(instr, out encodingResult);

            int subResult;
            string resultStr = GetEncodedStringFromGSM7bit(gsm7bitEnc, out subResult);

            if (subResult == ENCODING_RESULT_SOMENOTACCEPTED)
                encodingResult = ENCODING_RESULT_SOMENOTACCEPTED;

            return resultStr;
        }

        /// <summary>
        /// Reverse pipeline: this class's decoder turns CIMD2 into Unicode, then gsmEnc turns it
        /// into GSM 7-bit. SOMENOTACCEPTED from the decode step overrides whatever gsmEnc reported.
        /// </summary>
        public string GetDecodedStringToGSM7bit(string instr, out int encodingResult)
        {
            int subResult;
            string unicodeStr = GetDecodedString(instr, out subResult);

            string resultStr = gsmEnc.GetEncodedString(unicodeStr, out encodingResult);
            if (subResult == ENCODING_RESULT_SOMENOTACCEPTED)
                encodingResult = ENCODING_RESULT_SOMENOTACCEPTED;

            return resultStr;
        }

        /// <summary>
        /// At each position the decoder tries escape sequences, then Specification, Probably and
        /// Guess in that order. A character found in several tables takes the first table's
        /// mapping, and a null instr throws NullReferenceException when Length is read.
        /// </summary>
        public override string GetDecodedString(string instr, out int encodingResult)
        {
            encodingResult = ENCODING_RESULT_ALLACCEPTED;
            var resultStr = new StringBuilder();

            for (int i = 0; i < instr.Length; i++)
            {
                bool encoded = false;
                if (!encoded)
                    foreach (int len in possibleLengths7bitSpecial)
                        if (i < instr.Length - (len - 1) && DecodeCIMD2CharStr_7bitSpecial[instr.Substring(i, len)] != null)
                        {
                            resultStr.Append((char)DecodeCIMD2CharStr_7bitSpecial[instr.Substring(i, len)]);
                            // Skips the rest of the escape; the for loop's own i++ supplies the
                            // last step.
                            i += (len - 1);
                            encoded = true;
                        };

                // '[' lands here and becomes 'Ä', while a literal 'Ä' misses this table and is
                // caught by Guess below.
                if (!encoded && DecodeISOLatinChar_Specification[instr[i]] != null)
                {
                    resultStr.Append((char)DecodeISOLatinChar_Specification[instr[i]]);
                    encoded = true;
                }

                if (!encoded && DecodeISOLatinChar_Probably[instr[i]] != null)
                {
                    resultStr.Append((char)DecodeISOLatinChar_Probably[instr[i]]);
                    encoded = true;
                }

                if (!encoded && DecodeISOLatinChar_Guess[instr[i]] != null)
                {
                    resultStr.Append((char)DecodeISOLatinChar_Guess[instr[i]]);
                    encoded = true;
                }

                // Appending '?' keeps one output character for each unmatched input character.
                if (!encoded)
                {
                    encodingResult = ENCODING_RESULT_SOMENOTACCEPTED;
                    resultStr.Append('?');
                }
            }
            return resultStr.ToString();
        }
    }
}
